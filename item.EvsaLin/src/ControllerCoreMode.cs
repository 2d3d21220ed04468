/*
 * Names three controller modes: two read-write modes and one read-only mode.
 */
namespace item
{
    namespace EvsaLin
    {
            public enum ControllerCoreMode
            {
                Parametrier_ReadWrite,
                OnlyMovement_ReadWrite,
                JustWatching_ReadOnly,
            }
    }
}
