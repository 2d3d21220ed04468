/*
 * Adapts a WPF Dispatcher to IGuiDispatcher. BeginInvoke queues the action and returns at once,
 * while Invoke blocks the caller until the action has run on the dispatcher's thread.
 */
using item.FenriVo.Services;
using System;
using System.Windows.Threading;

namespace item.FenriVo.Wpf
{
    public class WpfDispatcher : IGuiDispatcher
    {
        private Dispatcher _dispatcher;

        public WpfDispatcher(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public void BeginInvoke(Action action)
        {
            _dispatcher.BeginInvoke(action);
        }

        public void Invoke(Action action)
        {
            _dispatcher.Invoke(action);
        }
    }
}
