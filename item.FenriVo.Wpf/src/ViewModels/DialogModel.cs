using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

using item.FenriVo.Translation;

namespace item.FenriVo.Wpf.ViewModels;

/// <summary>
/// A ViewModel that supports a standard wizard or dialog window.
/// </summary>
/// <typeparam name="T">The type of the model.</typeparam>
public abstract class DialogModel<T>
    : TriniDat.AFW.Wpf.DialogModel<T>
    where T : class
{
    /// <summary>
    /// Gets the title of this dialog.
    /// </summary>
    public TranslatedString Title { get; protected set; }

    /// <summary>
    /// Title is left unset here, so derived dialogs assign it themselves.
    /// </summary>
    public DialogModel(T model) : base(model) 
    {
    
    }
}

/// <summary>
/// A DialogModel that does not depend on a specific model.
/// </summary>
public class DialogModel : DialogModel<object>
{
    /// <summary>
    /// Passes a null model, so derived dialogs built on this class must not rely on Model being
    /// set.
    /// </summary>
    public DialogModel() : base(null)
	{
	}
}
