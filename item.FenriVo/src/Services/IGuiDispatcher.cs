/*
 * Interface for running Action delegates, with queued and direct entry points.
 */
using System;

namespace item.FenriVo.Services
{
    public interface IGuiDispatcher
    {
        void BeginInvoke(Action action);
        void Invoke(Action action);
    }
}
