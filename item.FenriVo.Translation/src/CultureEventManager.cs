/*
 * Relays the translation engine's CultureChanged event to subscribers through WPF's weak-event
 * mechanism, so a subscription alone does not keep a listener alive. Add and Remove register
 * handlers against the current TranslationEngine.Engine. WPF calls StartListening when the first
 * handler for that source arrives and StopListening when the last one leaves, which hooks and
 * unhooks the single real subscription. DeliverEvent then passes each raised event on to the
 * handlers that are still live.
 */
using System;
using System.Windows;

namespace item.FenriVo.Translation
{
    public class CultureEventManager : WeakEventManager
    {
        /// <summary>
        /// WeakEventManager keeps one manager per type, so the first access creates and registers
        /// this one and later accesses reuse it.
        /// </summary>
        private static CultureEventManager Instance
        {
            get
            {
                Type managerType = typeof(CultureEventManager);
                CultureEventManager manager = (CultureEventManager)GetCurrentManager(managerType);

                if (manager == null)
                {
                    manager = new CultureEventManager();
                    CultureEventManager.SetCurrentManager(managerType, manager);
                }
                return manager;
            }
        }
        
        protected override void StartListening(object source)
        {
            if(TranslationEngine.Engine != null)
                TranslationEngine.Engine.CultureChanged += OnCultureChanged;
        }

        protected override void StopListening(object source)
        {
            if(TranslationEngine.Engine != null)
                TranslationEngine.Engine.CultureChanged -= OnCultureChanged;
        }

        private void OnCultureChanged(object sender, EventArgs args)
        {
            base.DeliverEvent(sender, args);
        }

        public static void Add(EventHandler handler)
        {
            TranslationEngine source = TranslationEngine.Engine;
            if (handler != null)
                Instance.ProtectedAddHandler(source, handler);
        }

        public static void Remove(EventHandler handler)
        {
            TranslationEngine source = TranslationEngine.Engine;
            if (handler != null)
                Instance.ProtectedRemoveHandler(source, handler);
        }
    }
}
