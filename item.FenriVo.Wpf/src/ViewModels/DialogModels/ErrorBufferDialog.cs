/*
 * Shows the controller's error buffer. While open, it keeps the model's system time subscribed
 * through the service and reloads the errors whenever the UI culture changes.
 */
using System;
using item.FenriVo.Models;
using item.FenriVo.Services;
using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels.DialogModels
{
    public class ErrorBufferDialog : DialogModel<ErrorBufferModel>
    {
        private readonly IServiceInterface _service;

        public ErrorBufferDialog(ErrorBufferModel model, IServiceInterface service) : base(model)
        {
            Title = new TranslatedString("Title_ErrorBuffer");
            _service = service;
            _service.Subscribe(Model.SystemTime, 1000, false);
            TranslationEngine.Engine.CultureChanged += CultureChanged;
        }

        /// <summary>
        /// Releases the subscription and culture handler taken in the constructor; without this,
        /// both stay registered after the dialog closes.
        /// </summary>
        protected override void OnDialogClosed()
        {
            _service.Unsubscribe(Model.SystemTime);
            TranslationEngine.Engine.CultureChanged -= CultureChanged;
        }

        private async void CultureChanged(object sender, EventArgs e)
        {
            ResetModel(await _service.GetErrors());
        }
    }
}
