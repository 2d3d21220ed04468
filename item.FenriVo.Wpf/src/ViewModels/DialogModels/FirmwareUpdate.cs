/*
 * Runs a firmware update as a modal dialog with a progress bar. Run or RunOnce starts the update
 * before showing the dialog, then returns UpdateResult once the dialog returns. While the service
 * call is pending, a dispatcher timer polls its progress every 500 ms. When the call finishes, the
 * timer stops and the dialog confirms itself. Closing the dialog with any result other than Yes
 * cancels the update on the service.
 */
using System;
using System.Threading.Tasks;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using TriniDat.AFW.Wpf;
using System.Windows.Threading;

namespace item.FenriVo.Wpf.ViewModels.DialogModels
{
    public class FirmwareUpdate : DialogModel
    {
        private int _totalRecords;
        private int _processedRecords;
        private bool _isFlashing;
        private DispatcherTimer _progressTimer;
        private readonly IServiceInterface _service;

        public int TotalRecords
        {
            get => _totalRecords;
            private set
            {
                _totalRecords = value;
                OnPropertyChanged(() => TotalRecords);
            }
        }
        public int ProcessedRecords
        {
            get => _processedRecords;
            private set
            {
                _processedRecords = value;
                OnPropertyChanged(() => ProcessedRecords);
            }
        }
        public bool IsFlashing
        {
            get => _isFlashing;
            private set
            {
                _isFlashing = value;
                OnPropertyChanged(() => IsFlashing);
            }
        }

        public string FileName { get; set; }

        public bool IsCancelled { get; private set; }

        public int UpdateResult { get; private set; }

        public FirmwareUpdate(IServiceInterface service)
        {
            Title = new TranslatedString("Title_LoadFirmware");
            _service = service;
        }

        public int Run()
        {
            var task = StartUpdate();
            base.Run();

            return UpdateResult;
        }

        public int RunOnce()
        {
            var task = StartUpdate();
            base.RunOnce();

            return UpdateResult;
        }

        /// <summary>
        /// Resets all state so the dialog can run again. UpdateResult starts at -1 and is replaced
        /// only by the value the service returns.
        /// </summary>
        private async Task StartUpdate()
        {
            // Fixed upper bound for the progress bar; progress values from the service are shown
            // against it.
            TotalRecords = 12500;
            ProcessedRecords = 0;
            IsFlashing = false;
            IsCancelled = false;
            UpdateResult = -1;

            StartProgressTimer();
            try
            {
                UpdateResult = await _service.StartFirmwareUpdate(FileName);
            }
            catch (Exception)
            {
                // UpdateResult stays -1 when the update fails.
            }
            finally
            {
                StopProgressTimer();
            }
            OnDialogConfirmed();
        }

        private void CancelUpdate()
        {
            IsCancelled = true;
            StopProgressTimer();
            _service.CancelFirmwareUpdate();
        }

        private void StartProgressTimer()
        {
            // A new timer is created for each update. Background priority runs its Tick on the UI
            // thread, below input and rendering work.
            _progressTimer = new DispatcherTimer(DispatcherPriority.Background);
            _progressTimer.Interval = TimeSpan.FromMilliseconds(500);
            _progressTimer.Tick += ProgressTimerTick;
            _progressTimer.IsEnabled = true;
        }

        private void StopProgressTimer()
        {
            // The timer is null when the dialog closes before any update started.
            if (_progressTimer != null)
                _progressTimer.IsEnabled = false;
        }

        private void ProgressTimerTick(object sender, EventArgs e)
        {
            var progress = _service.GetFirmwareUpdateProgress();

            // A progress of -1 is taken as the flashing phase: the bar is filled once and
            // IsFlashing is set. Positive values update the count, and 0 or other negatives leave
            // it unchanged.
            if (progress == -1 && !IsFlashing)
            {
                ProcessedRecords = TotalRecords;
                IsFlashing = true;
            }
            else if (progress > 0)
            {
                ProcessedRecords = progress;
            }
        }

        protected override void OnDialogClosed()
        {
            if (Result != TriniDat.AFW.Wpf.DialogResult.Yes)
                CancelUpdate();
        }
    }
}
