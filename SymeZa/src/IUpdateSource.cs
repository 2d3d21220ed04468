/*
 * Contract for a server that SymeZaApp asks for the version list and files; a null XmlDocument
 * counts as no answer, so SymeZaApp tries the next source.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml;

namespace SymeZa
{
    public interface IUpdateSource
    {
        event Action<UpdateProgress> DownloadProgress;
        string UpdateURL { get; }
        string Name { get; }
        Task<bool> DownloadUpdatesAsync(List<string> UpdateList);
        Task<XmlDocument> DownloadUpdateInfoAsync();
    }
}
