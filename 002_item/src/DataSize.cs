using System;

namespace item
{
    namespace Controller
    {
        namespace Core
        {
            public enum DataSize
            {
                Byte = 1,
                Word = 2,
                DWord = 4
            }
        }
    }
}
