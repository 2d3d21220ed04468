namespace item
{
    namespace Controller
    {
        namespace Core
        {
            public enum ControllerCoreMode
            {
                Parametrier_ReadWrite,
                OnlyMovement_ReadWrite,
                JustWatching_ReadOnly,
            }
        }
    }
}
