/*
 * A content control that lets its content be dragged out, carrying data from DragDefinitions, and
 * accepts drops matched against DropDefinitions. A left press stores the pointer position. Once
 * the mouse moves past the system drag distance, each drag definition's Parameter binding is
 * refreshed and its value is put into one DataObject under its DataFormat, with the union of their
 * actions as the allowed effects, while a DragDropAdorner shows the Adorner content. On drag
 * enter, drop definitions are filtered and cached. Drag over and drop then pick the first one
 * whose modifier keys are all held; drag over exposes DroppedFormat/DroppedData and drop runs that
 * definition's command. Both definition collections are given the container's DataContext.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace item.FenriVo.Wpf.Controls
{
	public class DragDropContainer : ContentControl
	{
		#region Constructors

		public DragDropContainer()
		{
			// Both collections share one handler, so newly added definitions inherit the
			// DataContext and AllowDrop is recomputed from DropDefinitions.
			DragDefinitions.CollectionChanged += OnDefinitionsChanged;
            DropDefinitions.CollectionChanged += OnDefinitionsChanged;
		}

		#endregion

		#region Public properties

		public static readonly DependencyProperty AdornerProperty =
			DependencyProperty.Register("Adorner", typeof(Object), typeof(DragDropContainer), new FrameworkPropertyMetadata(null));

		public Object Adorner
		{
			get { return GetValue(AdornerProperty); }
			set { SetValue(AdornerProperty, value); }
		}

		public static readonly DependencyProperty AdornerTemplateProperty =
			DependencyProperty.Register("AdornerTemplate", typeof(DataTemplate), typeof(DragDropContainer), new FrameworkPropertyMetadata(null));

		public DataTemplate AdornerTemplate
		{
			get { return (DataTemplate)GetValue(AdornerTemplateProperty); }
			set { SetValue(AdornerTemplateProperty, value); }
		}

		/// <summary>
		/// Read-only from outside. Drag over sets it to the data the matching drop definition would
		/// receive; leave, drop or no match reset it to null.
		/// </summary>
		private static readonly DependencyPropertyKey DroppedDataPropertyKey =
			DependencyProperty.RegisterReadOnly("DroppedData", typeof(Object), typeof(DragDropContainer), new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty DroppedDataProperty = DroppedDataPropertyKey.DependencyProperty;

		public Object DroppedData
		{
			get { return GetValue(DroppedDataProperty); }
            private set { SetValue(DroppedDataPropertyKey, value); }
		}

		private static readonly DependencyPropertyKey DroppedFormatPropertyKey =
			DependencyProperty.RegisterReadOnly("DroppedFormat", typeof(string), typeof(DragDropContainer), new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty DroppedFormatProperty = DroppedFormatPropertyKey.DependencyProperty;

		public string DroppedFormat
		{
			get { return (string)GetValue(DroppedFormatProperty); }
            private set { SetValue(DroppedFormatPropertyKey, value); }
		}

		/// <summary>
		/// True only while ExecuteDragAndDrop is running.
		/// </summary>
		private static readonly DependencyProperty IsDraggingProperty =
			DependencyProperty.Register("IsDragging", typeof(bool), typeof(DragDropContainer), new FrameworkPropertyMetadata(false));

		public bool IsDragging
		{
			get { return (bool)GetValue(IsDraggingProperty); }
			set { SetValue(IsDraggingProperty, value); }
		}

		/// <summary>
		/// Mirrors the effect most recently reported through GiveFeedback while this control is the
		/// drag source, and is reset to None when the drag ends.
		/// </summary>
		private static readonly DependencyProperty DraggingEffectProperty =
			DependencyProperty.Register("DraggingEffect", typeof(DragDropEffects), typeof(DragDropContainer), new FrameworkPropertyMetadata(DragDropEffects.None));

		public DragDropEffects DraggingEffect
		{
			get { return (DragDropEffects)GetValue(DraggingEffectProperty); }
			set { SetValue(DraggingEffectProperty, value); }
		}

		public DragDefinition.Collection DragDefinitions
		{
			get;
		} = new DragDefinition.Collection();

		public DropDefinition.Collection DropDefinitions
		{
			get;
		} = new DropDefinition.Collection();

		#endregion

		#region Private properties

		/// <summary>
		/// Position of a pending left-button press, relative to this control. It is null when no
		/// press is pending: mouse up clears it, and so does the start of a drag.
		/// </summary>
		internal Point? DragOrigin
		{
			get;
			private set;
		}

		#endregion

		#region Private fields

		private DragDropAdorner _adorner;
		/// <summary>
		/// Drop definitions applicable to the current drag, computed on drag enter. It is null
		/// outside a drag over this control, which makes GetDefinition return null.
		/// </summary>
		private List<DropDefinition> _dropDefinitions;

		#endregion

		#region Property change handlers

		/// <summary>
		/// The definitions are held in plain collections rather than as children, so each
		/// DataContext change here is pushed to every definition by hand.
		/// </summary>
		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			if (e.Property == DataContextProperty)
			{
				foreach (var target in DragDefinitions)
					target.DataContext = e.NewValue;

				foreach (var target in DropDefinitions)
					target.DataContext = e.NewValue;
			}

			base.OnPropertyChanged(e);
		}

		private void OnDefinitionsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				// Casting to the shared base type works for items of either collection. Removed
				// items keep the DataContext they were given.
				foreach (var target in e.NewItems.Cast<DragDropDefinition>())
					target.DataContext = DataContext;
			}

			// Changes to DragDefinitions also reach this handler, but AllowDrop depends only on
			// whether any drop definition exists.
			AllowDrop = DropDefinitions.Any();
		}

		#endregion

		#region Drag methods

	    private static readonly double HorizontalDragDistance;
	    private static readonly double VerticalDragDistance;

        /// <summary>
        /// Registers a default style keyed by this type and reads the system drag thresholds once,
        /// when the type is initialised.
        /// </summary>
        static DragDropContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
	            typeof (DragDropContainer),
	            new FrameworkPropertyMetadata(typeof (DragDropContainer)));

            HorizontalDragDistance = SystemParameters.MinimumHorizontalDragDistance;
            VerticalDragDistance = SystemParameters.MinimumVerticalDragDistance;
        }

		protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
				DragOrigin = e.GetPosition(this);

			base.OnPreviewMouseDown(e);
		}

		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseUp(e);
			DragOrigin = null;
		}

		protected override void OnPreviewMouseMove(MouseEventArgs e)
		{
			// Moves are ignored unless a press is pending and there is something to drag.
			if (!(DragOrigin.HasValue && DragDefinitions.Any()))
				return;

			if (e.LeftButton != MouseButtonState.Pressed)
				return;

			var point = e.GetPosition(this);
			var offset = DragOrigin.Value - point;

			// Either axis alone can start the drag. With a threshold of 4, a press at (10,10) and
			// a move to (15,11) give offset (-5,-1); |-5| > 4, so the drag starts.
			if ((Math.Abs(offset.X) > HorizontalDragDistance) || (Math.Abs(offset.Y) > VerticalDragDistance))
				ExecuteDragAndDrop();

		    // Once a press is pending with the button held, the move is marked handled even before
		    // the threshold is passed.
		    e.Handled = true;
		}

		protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
		{
			// GiveFeedback is raised repeatedly on the source during the drag, so the adorner
			// follows the pointer and DraggingEffect tracks the target's current effect.
			DraggingEffect = e.Effects;
			_adorner?.UpdatePosition();
			base.OnGiveFeedback(e);
		}

		private void CreateDragDropAdorner()
		{
			var template = GetAdornerTemplate();

			_adorner = new DragDropAdorner(this, Adorner, template);
			// Clearing the origin means moves after the drag ends cannot start another drag until
			// there is a new press.
			DragOrigin = null;
		}

		private void ClearDragDropAdorner()
		{
			if (_adorner != null)
			{
				_adorner.RemoveContent();
				_adorner = null;
			}
		}

		/// <summary>
		/// An explicit AdornerTemplate wins. Otherwise the lookup uses a DataTemplate resource
		/// keyed by the Adorner object's runtime type. The result is null when Adorner is null.
		/// </summary>
		private DataTemplate GetAdornerTemplate()
		{
			DataTemplate template = null;

			if (Adorner != null)
				template = AdornerTemplate ?? (TryFindResource(Adorner.GetType()) as DataTemplate);

			return template;
		}

		#endregion

		#region Drop methods

		protected override void OnDragEnter(DragEventArgs e)
		{
			var formats = e.Data.GetFormats();
			
			// A definition passes when all its action flags are allowed, its format is present and
			// its command accepts the data. For example, Action Copy with AllowedEffects Copy|Move
			// passes, because (Copy|Move)&Copy == Copy. Sorting by Modifiers, descending, puts
			// larger key-state values first, so ControlKey (8) precedes ShiftKey (4), and a
			// definition with None (0) comes last as the fallback.
			_dropDefinitions = DropDefinitions
				.Where(x => (e.AllowedEffects & x.Action) == x.Action)
				.Where(x => formats.Contains(x.DataFormat))
				.Where(x => x.CanExecute(e.Data, this))
				.OrderByDescending(x => x.Modifiers)
				.ToList();

			// Evaluates once immediately, so the effects and DroppedData are set on entry without
			// waiting for the first DragOver.
			OnDragOver(e);
		}

		protected override void OnDragLeave(DragEventArgs e)
		{
			_dropDefinitions = null;
			DroppedFormat = null;
			DroppedData = null;

            e.Handled = true;
		}

		/// <summary>
		/// This runs again on every drag over because modifier keys can change mid-drag. The
		/// returned Effects tell the source which cursor to show.
		/// </summary>
		protected override void OnDragOver(DragEventArgs e)
		{
			var definition = GetDefinition(e);

			if (definition != null)
			{
				DroppedFormat = definition.DataFormat;
				DroppedData = e.Data.GetData(definition.DataFormat);
				e.Effects = definition.Action;
			}
			else
			{
				DroppedFormat = null;
				DroppedData = null;
				e.Effects = DragDropEffects.None;
			}

            e.Handled = true;
		}

		protected override void OnDrop(DragEventArgs e)
		{
			var definition = GetDefinition(e);

			// Execute checks CanExecute again before running the command. State is reset
			// afterwards whether or not a definition matched.
			if (definition != null)
				definition.Execute(e.Data, this);

			_dropDefinitions = null;
			DroppedFormat = null;
			DroppedData = null;

            e.Handled = true;
		}

		private DropDefinition GetDefinition(DragEventArgs e)
		{
			if (_dropDefinitions == null)
				return null;

			// All of a definition's modifier flags must be held. With KeyStates
			// LeftMouseButton|ControlKey, a ControlKey definition matches, a ShiftKey one does
			// not, and None always matches.
			return _dropDefinitions
				.FirstOrDefault(x => (e.KeyStates & x.Modifiers) == x.Modifiers);
		}

		#endregion

		#region Private methods

		private void ExecuteDragAndDrop()
		{
			try
			{
				IsDragging = true;

				CreateDragDropAdorner();
				// DoDragDrop blocks until the drop completes or is cancelled, so the finally block
				// runs after the whole operation and removes the adorner.
				StartDragDropOperation();
			}
			catch
			{
			}
			finally
			{
				ClearDragDropAdorner();
				IsDragging = false;
				DraggingEffect = DragDropEffects.None;
			}
		}

		private void StartDragDropOperation()
		{
			var data = new DataObject();
			var effects = DragDropEffects.None;

			foreach (var target in DragDefinitions)
			{
				UpdateParameterBinding(target);

				data.SetData(target.DataFormat, target.Parameter);
				// The allowed effects are the union of all definitions' actions; for example, Copy
				// from one definition and Move from another give Copy|Move.
				effects |= target.Action;
			}
			
			DragDrop.DoDragDrop(this, data, effects);
		}

		private void UpdateParameterBinding(DragDefinition target)
		{
			// Forces a bound Parameter to re-read its source, so the value placed in the data
			// object is current at the moment the drag starts.
			BindingExpressionBase expression = BindingOperations.GetBindingExpression(target, DragDefinition.ParameterProperty);
			expression?.UpdateTarget();
		}

		#endregion
	}

	/// <summary>
	/// Common base of drag and drop definitions. Action is the drag effect the definition offers or
	/// accepts, and DataFormat is the data object format it reads or writes.
	/// </summary>
	public abstract class DragDropDefinition : FrameworkContentElement
	{
		#region Public properties

		public static readonly DependencyProperty ActionsProperty =
			DependencyProperty.Register("Action", typeof(DragDropEffects), typeof(DragDropDefinition),
				new FrameworkPropertyMetadata(DragDropEffects.None));

		public DragDropEffects Action
		{
			get { return (DragDropEffects)GetValue(ActionsProperty); }
			set { SetValue(ActionsProperty, value); }
		}

		public static readonly DependencyProperty DataFormatProperty =
			DependencyProperty.Register("DataFormat", typeof(string), typeof(DragDropDefinition),
				new FrameworkPropertyMetadata("Unknown"));

		public string DataFormat
		{
			get { return (string)GetValue(DataFormatProperty); }
			set { SetValue(DataFormatProperty, value); }
		}
		#endregion
	}

	public class DragDefinition : DragDropDefinition
	{
		#region Public properties

		public static readonly DependencyProperty ParameterProperty =
			DependencyProperty.Register("Parameter", typeof(Object), typeof(DragDefinition));

		public Object Parameter
		{
			get { return GetValue(ParameterProperty); }
			set { SetValue(ParameterProperty, value); }
		}

		#endregion

		#region Public types

		public class Collection : ObservableCollection<DragDefinition>
		{
			/// <summary>
			/// The constructor is internal, so instances are created inside this assembly, as the
			/// container's property initializers do.
			/// </summary>
			internal Collection()
			{
			}
		}

		#endregion
	}

	public class DropDefinition : DragDropDefinition
	{
		#region Public properties

		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register("Command", typeof(ICommand), typeof(DropDefinition));

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		/// <summary>
		/// Key and mouse states that must all be held for this definition to be chosen. The default
		/// of zero matches any state.
		/// </summary>
		public static readonly DependencyProperty ModifiersProperty =
			DependencyProperty.Register("Modifiers", typeof(DragDropKeyStates), typeof(DropDefinition));

		public DragDropKeyStates Modifiers
		{
			get { return (DragDropKeyStates)GetValue(ModifiersProperty); }
			set { SetValue(ModifiersProperty, value); }
		}

		#endregion

		#region Public types

		public class Collection : ObservableCollection<DropDefinition>
		{
			internal Collection()
			{
			}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Pairs the dragged data stored under this definition's format with the DataContext of the
		/// receiving container.
		/// </summary>
		private DragDropParameter GetParameter(IDataObject source, DragDropContainer target)
		{
			var parameter = source.GetData(DataFormat);
			var container = target.DataContext;

			return new DragDropParameter(parameter, container);
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Used on drag enter to decide whether this definition applies to the incoming data at
		/// all.
		/// </summary>
		internal bool CanExecute(IDataObject source, DragDropContainer target)
		{
			var parameter = GetParameter(source, target);
		    return Command.CanExecute(parameter, target);
		}

		internal void Execute(IDataObject source, DragDropContainer target)
		{
			var parameter = GetParameter(source, target);

			if (Command.CanExecute(parameter, target))
				Command.Execute(parameter, target);
		}

		#endregion
	}

	/// <summary>
	/// Command parameter for drops. Source is the dragged data and Target is the drop container's
	/// DataContext; both are fixed at construction.
	/// </summary>
	public class DragDropParameter
	{
		#region Public properties

		public Object Source
		{
			get;
			private set;
		}

		public Object Target
		{
			get;
			private set;
		}

		#endregion

		#region Constructors

		internal DragDropParameter(Object source, Object target)
		{
			Source = source;
			Target = target;
		}

		#endregion
	}
}
