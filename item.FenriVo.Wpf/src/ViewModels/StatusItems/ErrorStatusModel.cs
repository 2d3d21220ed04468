/*
 * Tracks the error codes reported by the service for display in the status bar. It subscribes to
 * the service's error and disconnect events in the constructor. A non-empty report replaces
 * ErrorList and sets HasError. An empty report or a disconnect clears both.
 */
using item.FenriVo.Models;
using item.FenriVo.Services;

using System.Collections.Generic;

using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.StatusItems;

public class ErrorStatusModel : ViewModel<StatusModel>
{
    private List<string> _allErrorCodes;
    private bool _hasError;
    private IServiceInterface _service;

    public List<string> ErrorList
    {
        get => _allErrorCodes;
        set
        {
            _allErrorCodes = value;
            OnPropertyChanged(() => ErrorList);
        }
    }

    public bool HasError
    {
        get => _hasError;
        private set
        {
            _hasError = value;
            OnPropertyChanged(() => HasError);
        }
    }

    public ErrorStatusModel(StatusModel model, IServiceInterface service)
        : base(model)
    {
        _service = service;
        // Subscriptions are made once here and are not removed in this class.
        _service.ErrorsReported += OnErrorsReported;
        _service.Disconnected += OnDisconnected;
    }

    private void OnErrorsReported(List<string> errorStrings)
    {
        // An empty report clears the state and leaves ErrorList null rather than an empty list.
        if (errorStrings.Count < 1)
        {
            HasError = false;
            ErrorList = null;
            return;
        }

        HasError = true;
        // A new list is built on each report, so ErrorList is a new reference every time and does
        // not share the list passed in by the service.
        var errorsToList = new List<string>();

        foreach (var item in errorStrings)
        {
            errorsToList.Add(item);
        }

        ErrorList = errorsToList;
    }

    private void OnDisconnected()
    {
        HasError = false;
        ErrorList = null;
    }
}
