/*
 * The partial class is the view model for editing a course program, a set of indexed position
 * records kept on the controller and shown as trees of nodes, where each node can link to a Next1
 * and a Next2 successor. This part binds the page's routed commands to handlers in the other part.
 * Clipboard, undo/redo and zoom are registered as global commands only while the page is active.
 * It also holds the editing state: the edited node, teach mode, position limits and zoom. Undo and
 * redo snapshot the shared position cache under the cache semaphore and run under the refresh
 * semaphore, the lock Execute takes for tree edits, so a restore cannot interleave with an edit.
 * The constructor subscribes to service and model events, and the trees are built once IsActive
 * turns true.
 */
using item.FenriVo.Models.InitialOperation;
using item.FenriVo.Models.Positioning;
using item.FenriVo.Services;
using item.FenriVo.Translation;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using item.FenriVo.Wpf.Controls;
using item.EvsaLin;
using TriniDat.AFW.Shared;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.IO;
using System.Threading;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning
{
	public partial class CourseProgram : FunctionalPage
	{
		/// <summary>
		/// The command objects are looked up once by resource key and shared by all instances; each
		/// instance binds its own handlers to them in InitializeCommandBindings.
		/// </summary>
		private static readonly ICommand AddRootNodeCommand = GetResource<ICommand>("AddRootNodeCommand");
		private static readonly ICommand DeleteAllPositionsCommand = GetResource<ICommand>("DeleteAllPositionsCommand");
		private static readonly ICommand BeginEditingCommand = GetResource<ICommand>("BeginEditingCommand");
		private static readonly ICommand EndEditingCommand = GetResource<ICommand>("EndEditingCommand");
		private static readonly ICommand ToggleSelectionCommand = GetResource<ICommand>("ToggleSelectionCommand");
		private static readonly ICommand SelectCommand = GetResource<ICommand>("SelectCommand");
		private static readonly ICommand SelectAndEditCommand = GetResource<ICommand>("SelectAndEditCommand");
		private static readonly ICommand SelectMultipleCommand = GetResource<ICommand>("SelectMultipleCommand");
		private static readonly ICommand SelectRangeCommand = GetResource<ICommand>("SelectRangeCommand");
		private static readonly ICommand SelectAdditionalRangeCommand = GetResource<ICommand>("SelectAdditionalRangeCommand");
		private static readonly ICommand DeselectAllCommand = GetResource<ICommand>("DeselectAllCommand");
		private static readonly ICommand AddTransitionCommand = GetResource<ICommand>("AddTransitionCommand");
		private static readonly ICommand RemoveTransitionCommand = GetResource<ICommand>("RemoveTransitionCommand");
		private static readonly ICommand StartProgramWithPositionCommand = GetResource<ICommand>("StartProgramWithPositionCommand");
		private static readonly ICommand ApproachPositionCommand = GetResource<ICommand>("ApproachPositionCommand");
		private static readonly ICommand SetAsStartPositionCommand = GetResource<ICommand>("SetAsStartPositionCommand");
		private static readonly ICommand SetAsHomePositionCommand = GetResource<ICommand>("SetAsHomePositionCommand");
		private static readonly ICommand ResetPositionCommand = GetResource<ICommand>("ResetPositionCommand");
		private static readonly ICommand SetPositionModeToAbsoluteCommand = GetResource<ICommand>("SetPositionModeToAbsoluteCommand");
		private static readonly ICommand SetPositionModeToRelativeCommand = GetResource<ICommand>("SetPositionModeToRelativeCommand");
		private static readonly ICommand SetPositionModeToRelativeToTargetCommand = GetResource<ICommand>("SetPositionModeToRelativeToTargetCommand");
		private static readonly ICommand SetSignalModeStartToExecuteCommand = GetResource<ICommand>("SetSignalModeStartToExecuteCommand");
		private static readonly ICommand SetSignalModeStartToAppendCommand = GetResource<ICommand>("SetSignalModeStartToAppendCommand");
		private static readonly ICommand SetSignalModeStartToIgnoreCommand = GetResource<ICommand>("SetSignalModeStartToIgnoreCommand");
		private static readonly ICommand SetSignalModeNextToExecuteCommand = GetResource<ICommand>("SetSignalModeNextToExecuteCommand");
		private static readonly ICommand SetSignalModeNextToAppendCommand = GetResource<ICommand>("SetSignalModeNextToAppendCommand");
		private static readonly ICommand SetSignalModeNextToIgnoreCommand = GetResource<ICommand>("SetSignalModeNextToIgnoreCommand");
		private static readonly ICommand SetSignalModeStopToExecuteCommand = GetResource<ICommand>("SetSignalModeStopToExecuteCommand");
		private static readonly ICommand SetSignalModeStopToIgnoreCommand = GetResource<ICommand>("SetSignalModeStopToIgnoreCommand");
		private static readonly ICommand SetTransitionTypeToStaticCommand = GetResource<ICommand>("SetTransitionTypeToStaticCommand");
		private static readonly ICommand SetTransitionTypeToDynamicCommand = GetResource<ICommand>("SetTransitionTypeToDynamicCommand");
		private static readonly ICommand SetTransitionTypeToNoneCommand = GetResource<ICommand>("SetTransitionTypeToNoneCommand");
		private static readonly ICommand ToggleProgramCommand = GetResource<ICommand>("ToggleProgramCommand");
		private static readonly ICommand StartProgramCommand = GetResource<ICommand>("StartProgramCommand");
		private static readonly ICommand EndProgramCommand = GetResource<ICommand>("EndProgramCommand");

		// Toolbar

		private static readonly ICommand TestDriveStopCommand = GetResource<ICommand>("TestDriveStopCommand");
		private static readonly ICommand TestDriveJogForwardCommand = GetResource<ICommand>("TestDriveJogForwardCommand");
		private static readonly ICommand TestDriveJogBackwardCommand = GetResource<ICommand>("TestDriveJogBackwardCommand");
		private static readonly ICommand SetNext1TriggerCommand = GetResource<ICommand>("SetNext1TriggerCommand");
		private static readonly ICommand SetNext2TriggerCommand = GetResource<ICommand>("SetNext2TriggerCommand");

		// Queue

		private static readonly ICommand RemoveNodeCommand = GetResource<ICommand>("RemoveNodeCommand");
		private static readonly ICommand CopyRemoveNodeCommand = GetResource<ICommand>("CopyRemoveNodeCommand");
		private static readonly ICommand AppendNodeCommand = GetResource<ICommand>("AppendNodeCommand");
		private static readonly ICommand CopyAppendNodeCommand = GetResource<ICommand>("CopyAppendNodeCommand");
		private static readonly ICommand LinkAppendNodeCommand = GetResource<ICommand>("LinkAppendNodeCommand");
		private static readonly ICommand PrependNodeCommand = GetResource<ICommand>("PrependNodeCommand");
		private static readonly ICommand CopyPrependNodeCommand = GetResource<ICommand>("CopyPrependNodeCommand");
		private static readonly ICommand CreateTransitionCommand = GetResource<ICommand>("CreateTransitionCommand");
		private static readonly ICommand CopyCreateTransitionCommand = GetResource<ICommand>("CopyCreateTransitionCommand");
		private static readonly ICommand LinkCreateTransitionCommand = GetResource<ICommand>("LinkCreateTransitionCommand");
		private static readonly ICommand AppendNewNodeCommand = GetResource<ICommand>("AppendNewNodeCommand");
		private static readonly ICommand PrependNewNodeCommand = GetResource<ICommand>("PrependNewNodeCommand");
		private static readonly ICommand CreateNewNodeTransitionCommand = GetResource<ICommand>("CreateNewNodeTransitionCommand");

		/// <summary>
		/// Used for the connection checks in can-execute predicates and for every read and write of
		/// controller positions.
		/// </summary>
		private IServiceInterface _service;
		private DragDropEffects _draggingEffect;
		private TranslatedString _next1Trigger;
		private TranslatedString _next2Trigger;
		/// <summary>
		/// Prepared node at the next free index that is not stored yet; the new-node drop commands
		/// and AddRootNodeCommand are enabled only while it is not null.
		/// </summary>
		private CourseTreeNode _newPosition;
		private CourseTreeNode _selectedCommonRoot;
		private CourseTreeNode _editedPosition;
		private bool _hasEditFocus;
		private double _maximumPosition;
		private double _minimumPosition;
		private bool _teachPosition;
		/// <summary>
		/// Starts at 1 and is kept inside ZoomMinimum..ZoomMaximum by SetZoomLevel.
		/// </summary>
		private double _zoomLevel = 1d;

		private readonly SemaphoreSlim _undoRedoSemaphore = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Each entry is a deep copy of the whole position cache keyed by position index, so undo
		/// and redo restore every position at once instead of replaying single edits.
		/// </summary>
		private readonly Stack<Dictionary<int, PositionData>> _undoStack = new Stack<Dictionary<int, PositionData>>();
		private readonly Stack<Dictionary<int, PositionData>> _redoStack = new Stack<Dictionary<int, PositionData>>();

		/// <summary>
		/// The setter calls the async SetEditedPosition without awaiting it, so the EditedPosition
		/// notification is raised once the selection semaphore has been acquired and released,
		/// which may be after the setter returns.
		/// </summary>
		public CourseTreeNode EditedPosition
		{
			get { return _editedPosition; }
			set { SetEditedPosition(value); }
		}

		public bool HasEditFocus
		{
			get { return _hasEditFocus; }
			set
			{
				_hasEditFocus = value;
				OnPropertyChanged(() => HasEditFocus);
			}
		}

		public double MaximumPosition
		{
			get { return _maximumPosition; }
			set
			{
				_maximumPosition = value;
				OnPropertyChanged(() => MaximumPosition);
			}
		}

		public double MinimumPosition
		{
			get { return _minimumPosition; }
			set
			{
				_minimumPosition = value;
				OnPropertyChanged(() => MinimumPosition);
			}
		}

		/// <summary>
		/// Notifies only on a real change, because OnPropertyChanged reacts to TeachPosition by
		/// copying the controller's current position into the edited node and writing that node.
		/// </summary>
		public bool TeachPosition
		{
			get { return _teachPosition; }
			set
			{
				if (_teachPosition != value)
				{
					_teachPosition = value;
					OnPropertyChanged(() => TeachPosition);
				}
			}
		}

		/// <summary>
		/// Values set here go through SetZoomLevel, so they are clamped before they are stored.
		/// </summary>
		public double ZoomLevel
		{
			get { return _zoomLevel; }
			set { SetZoomLevel(value); }
		}

		public double ZoomMinimum
		{
			get { return 0.2; }
		}

		public double ZoomMaximum
		{
			get { return 2d; }
		}

		public PositionData CopiedPositionData { get; set; }

		/// <summary>
		/// Its change callback is DesiredPositionChanged, which copies the value into the edited
		/// node's position and writes it to the controller.
		/// </summary>
		public ThrottledProperty<double> DesiredPosition { get; private set; }

		/// <summary>
		/// Hides the base Model with a cast to the positioning model, which the constructor obtains
		/// from service.GetCourseProgram.
		/// </summary>
		public new item.FenriVo.Models.Positioning.CourseProgram Model
		{
			get { return (item.FenriVo.Models.Positioning.CourseProgram)base.Model; }
		}

		public CourseProgram(IServiceInterface service)
			: base(service.GetCourseProgram())
		{
			_service = service;
			Title = new TranslatedString("Title_CourseProgram");
			HelpSearchKey = "Help_CourseProgram";
			HelpResource = "PositioningCourseProgramHelp";
			HasHorizontalScrollBar = false;
			HasVerticalScrollBar = false;
			HasInternalMargin = false;

			InitializeCommandBindings();

			// Created before the event subscriptions so that RefreshDesiredPosition, reached
			// through editing, always finds it.
			DesiredPosition = new ThrottledProperty<double>(DesiredPositionChanged);

			// A disconnect empties the cache and every tree, and PositionChanged adds or updates
			// cached records as the controller reports them.
			service.Disconnected += ClearTrees;
			service.PositionChanged += PositionChanged;
			// When the cache percentage reaches 100, _cacheCompletion is completed, and
			// InitializeTrees waits for that before it builds any tree.
			Model.PositionCachePercentage.PropertyChanged += PositionCachePercentageChanged;
			Model.CurrentPosition.PropertyChanged += CurrentPositionChanged;
			Model.MaximumPosition.PropertyChanged += EndSwitchPositionChanged;
			Model.MinimumPosition.PropertyChanged += EndSwitchPositionChanged;
			Model.DigitalInputs.PropertyChanged += DigitalInputsPropertyChanged;
			Model.Next1.PropertyChanged += Next1PropertyChanged;
			Model.Next2.PropertyChanged += Next2PropertyChanged;
			Model.ProductData.PropertyChanged += ProductDataChanged;
			// Each selection change updates the nodes' IsSelected flags and recomputes
			// SelectedCommonRoot, which the drag and drop predicates depend on.
			SelectedNodes.CollectionChanged += SelectedNodesChanged;
			// Filled once here for the current controller, and filled again by ProductDataChanged
			// when the controller changes.
			RefreshSelectableTriggers();
		}

		/// <summary>
		/// Each registration pairs a command with an optional can-execute predicate and an action.
		/// Every handler that reads SelectedNodes.First() is guarded by SingleNodeSelected, so
		/// First always has exactly one node to return.
		/// </summary>
		private void InitializeCommandBindings()
		{
			// The command parameter is the position index to move to while the axis is not moving.
			CommandHandler.Register<int>(ToggleProgramCommand, x => _service.IsConnected, ToggleProgram);
			CommandHandler.Register(StartProgramCommand, () => _service.IsConnected, () => StartProgramWithPosition(null));
			CommandHandler.Register(EndProgramCommand, () => _service.IsConnected, EndProgram);

			// Toolbar

			CommandHandler.Register(TestDriveStopCommand, () => _service.IsConnected, () => _service.SendMovementCommand(MovementMode.NormalStop));
			CommandHandler.Register(TestDriveJogForwardCommand, () => _service.IsConnected, () => _service.SendMovementCommand(MovementMode.JogForward));
			CommandHandler.Register(TestDriveJogBackwardCommand, () => _service.IsConnected, () => _service.SendMovementCommand(MovementMode.JogBackwards));
			CommandHandler.Register(AddRootNodeCommand, () => NewPosition != null, () => CreateTree());
			// Registered without a predicate, so it stays enabled even when the service is
			// disconnected.
			CommandHandler.Register(DeleteAllPositionsCommand, () => DeleteAllPositions());

			// Internal

			CommandHandler.Register(BeginEditingCommand, AnyNodeSelected, () => BeginEditing(true));
			CommandHandler.Register(EndEditingCommand, EndEditing);
			CommandHandler.Register<CourseTreeNode>(ToggleSelectionCommand, ToggleSelection);
			CommandHandler.Register<CourseTreeNode>(SelectCommand, x => Select(x, false));
			CommandHandler.Register<CourseTreeNode>(SelectAndEditCommand, x => Select(x, true));
			// Despite the command name, each node's membership is toggled and the rest of the
			// selection is kept; OfType drops any items in the parameter that are not nodes.
			CommandHandler.Register<IEnumerable>(SelectMultipleCommand, x => SelectToggle(x.OfType<CourseTreeNode>()));
			CommandHandler.Register<CourseTreeNode>(SelectRangeCommand, x => SelectRange(x, false));
			CommandHandler.Register<CourseTreeNode>(SelectAdditionalRangeCommand, x => SelectRange(x, true));
			CommandHandler.Register(ApplicationCommands.SelectAll, SelectAll);
			CommandHandler.Register(DeselectAllCommand, DeselectAll);

			// Controller

			CommandHandler.Register(ResetPositionCommand, AnyNodeSelected, () => ResetPosition(SelectedNodes.ToList()));
			CommandHandler.Register(AddTransitionCommand, SingleNodeSelected, () => AddTransition(SelectedNodes.First()));
			CommandHandler.Register(RemoveTransitionCommand, SingleNodeSelected, () => RemoveTransition(SelectedNodes.First()));
			CommandHandler.Register(StartProgramWithPositionCommand, SingleNodeSelected, () => StartProgramWithPosition(SelectedNodes.First()));
			CommandHandler.Register(ApproachPositionCommand, SingleNodeSelected, () => ApproachPosition(SelectedNodes.First()));

			CommandHandler.Register(SetAsStartPositionCommand, () => SingleNodeSelected() && !SelectedNodes.First().IsStartPosition,
				() => SetAsStartPosition(SelectedNodes.First()));
			CommandHandler.Register(SetAsHomePositionCommand, () => SingleNodeSelected() && !SelectedNodes.First().IsHomePosition,
				() => SetAsHomePosition(SelectedNodes.First()));
			CommandHandler.Register(SetPositionModeToAbsoluteCommand, SingleNodeSelected,
				() => SetPositionMode(SelectedNodes.First(), PositionMode.Absolute));
			CommandHandler.Register(SetPositionModeToRelativeCommand, SingleNodeSelected,
				() => SetPositionMode(SelectedNodes.First(), PositionMode.RelativeToLastPosition));
			CommandHandler.Register(SetPositionModeToRelativeToTargetCommand, SingleNodeSelected,
				() => SetPositionMode(SelectedNodes.First(), PositionMode.RelativeToTrigger));
			CommandHandler.Register(SetSignalModeStartToExecuteCommand, SingleNodeSelected,
				() => SetSignalModeStart(SelectedNodes.First(), SignalMode.Execute));
			CommandHandler.Register(SetSignalModeStartToAppendCommand, SingleNodeSelected,
				() => SetSignalModeStart(SelectedNodes.First(), SignalMode.Append));
			CommandHandler.Register(SetSignalModeStartToIgnoreCommand, SingleNodeSelected,
				() => SetSignalModeStart(SelectedNodes.First(), SignalMode.Ignore));
			CommandHandler.Register(SetSignalModeNextToExecuteCommand, SingleNodeSelected,
				() => SetSignalModeNext(SelectedNodes.First(), SignalMode.Execute));
			CommandHandler.Register(SetSignalModeNextToAppendCommand, SingleNodeSelected,
				() => SetSignalModeNext(SelectedNodes.First(), SignalMode.Append));
			CommandHandler.Register(SetSignalModeNextToIgnoreCommand, SingleNodeSelected,
				() => SetSignalModeNext(SelectedNodes.First(), SignalMode.Ignore));
			CommandHandler.Register(SetSignalModeStopToExecuteCommand, SingleNodeSelected,
				() => SetSignalModeStop(SelectedNodes.First(), SignalMode.Execute));
			CommandHandler.Register(SetSignalModeStopToIgnoreCommand, SingleNodeSelected,
				() => SetSignalModeStop(SelectedNodes.First(), SignalMode.Ignore));
			CommandHandler.Register(SetTransitionTypeToStaticCommand, SingleNodeSelected,
				() => SetTransitionTypeToStatic(SelectedNodes.First()));
			CommandHandler.Register(SetTransitionTypeToDynamicCommand, SingleNodeSelected,
				() => SetTransitionTypeToDynamic(SelectedNodes.First()));
			CommandHandler.Register(SetTransitionTypeToNoneCommand, SingleNodeSelected,
				() => SetTransitionTypeToNone(SelectedNodes.First()));

			// Waypoint input

			CommandHandler.Register<int>(SetNext1TriggerCommand, x => x == 0 || x != Model.Next2.Value, x => Model.Next1.Value = x);
			CommandHandler.Register<int>(SetNext2TriggerCommand, x => x == 0 || x != Model.Next1.Value, x => Model.Next2.Value = x);

			// Queue

			CommandHandler.Register<DragDropParameter>(RemoveNodeCommand, x => RemoveNodes(SelectedNodes.ToList(), false));
			CommandHandler.Register<DragDropParameter>(CopyRemoveNodeCommand, x => RemoveNodes(SelectedNodes.ToList(), true));

			// The move form also rejects a target that is selected or whose parent is selected,
			// because those nodes are themselves detached by the move; the copy form only needs a
			// continuous selection.
			CommandHandler.Register<DragDropParameter>(PrependNodeCommand, x => CanPrependTo(x.GetTargetNode()) &&
				!SelectedNodes.Contains(x.GetTargetNode()) && !SelectedNodes.Contains(x.GetTargetNode().Parent),
				x => PrependNodes(SelectedNodes.ToList(), x.GetTargetNode(), false));
			CommandHandler.Register<DragDropParameter>(CopyPrependNodeCommand, x => CanPrependTo(x.GetTargetNode()),
				x => PrependNodes(SelectedNodes.ToList(), x.GetTargetNode(), true));

			// Appending needs a target without Next1 that is not a duplicate reference; the move
			// form also rejects a selected target.
			CommandHandler.Register<DragDropParameter>(AppendNodeCommand, x => CanAppendTo(x.GetTargetNode()) && !SelectedNodes.Contains(x.GetTargetNode()),
				x => AppendNodes(SelectedNodes.ToList(), x.GetTargetNode(), false));
			CommandHandler.Register<DragDropParameter>(CopyAppendNodeCommand, x => CanAppendTo(x.GetTargetNode()),
				x => AppendNodes(SelectedNodes.ToList(), x.GetTargetNode(), true));
			CommandHandler.Register<DragDropParameter>(LinkAppendNodeCommand, x => CanAppendTo(x.GetTargetNode()),
				x => AppendAsDuplicate(SelectedNodes.ToList(), x.GetTargetNode()));

			// A transition goes into Next2, so the target must already have Next1 and a free
			// Next2.
			CommandHandler.Register<DragDropParameter>(CreateTransitionCommand, x => CanCreateTransitionAt(x.GetTargetNode()) &&
				!SelectedNodes.Contains(x.GetTargetNode()) && !SelectedNodes.Contains(x.GetTargetNode().Next1),
				x => CreateTransition(SelectedNodes.ToList(), x.GetTargetNode(), false));
			CommandHandler.Register<DragDropParameter>(CopyCreateTransitionCommand, x => CanCreateTransitionAt(x.GetTargetNode()),
				x => CreateTransition(SelectedNodes.ToList(), x.GetTargetNode(), true));
			CommandHandler.Register<DragDropParameter>(LinkCreateTransitionCommand, x => CanCreateTransitionAt(x.GetTargetNode()),
				x => CreateTransitionAsDuplicate(SelectedNodes.ToList(), x.GetTargetNode()));

			// These commands insert the prepared NewPosition node. GenerateNewPosition sets it to
			// null when no free index is left, which disables them.
			CommandHandler.Register<DragDropParameter>(PrependNewNodeCommand, x => NewPosition != null,
				x => PrependNodes(new[] { NewPosition }, x.GetTargetNode(), false));
			CommandHandler.Register<DragDropParameter>(AppendNewNodeCommand, x => NewPosition != null && x.GetTargetNode().Next1 == null && !x.GetTargetNode().IsDuplicate,
				x => AppendNodes(new[] { NewPosition }, x.GetTargetNode(), false));
			CommandHandler.Register<DragDropParameter>(CreateNewNodeTransitionCommand, x => NewPosition != null && x.GetTargetNode().Next1 != null && x.GetTargetNode().Next2 == null,
				x => CreateTransition(new[] { NewPosition }, x.GetTargetNode(), false));
		}

		/// <summary>
		/// The global bindings are added here and removed in OnDeactivated, so the clipboard, undo
		/// and zoom shortcuts act on this page only while it is active.
		/// </summary>
		protected override void OnActivated()
		{
			CommandHandler.RegisterGlobal(ApplicationCommands.Undo, () => Undo());
			CommandHandler.RegisterGlobal(ApplicationCommands.Redo, () => Redo());

			CommandHandler.RegisterGlobal(ApplicationCommands.Cut, AnyNodeSelected, () => CutPositions(SelectedNodes.ToList()));
			CommandHandler.RegisterGlobal(ApplicationCommands.Copy, AnyNodeSelected, () => CopyPositions(SelectedNodes.ToList()));
			CommandHandler.RegisterGlobal(ApplicationCommands.Paste, CanPaste, () => PastePositions());
			CommandHandler.RegisterGlobal(ApplicationCommands.Delete, AnyNodeSelected, () => DeletePosition(SelectedNodes.ToList()));

			CommandHandler.RegisterGlobal<double>(NavigationCommands.Zoom, SetZoomLevel);
			CommandHandler.RegisterGlobal(NavigationCommands.IncreaseZoom, IncreaseZoomLevel);
			CommandHandler.RegisterGlobal(NavigationCommands.DecreaseZoom, DecreaseZoomLevel);
		}

		protected override void OnDeactivated()
		{
			CommandHandler.DeregisterGlobal(ApplicationCommands.Undo);
			CommandHandler.DeregisterGlobal(ApplicationCommands.Redo);

			CommandHandler.DeregisterGlobal(ApplicationCommands.Cut);
			CommandHandler.DeregisterGlobal(ApplicationCommands.Copy);
			CommandHandler.DeregisterGlobal(ApplicationCommands.Paste);
			CommandHandler.DeregisterGlobal(ApplicationCommands.Delete);

			CommandHandler.DeregisterGlobal(NavigationCommands.Zoom);
			CommandHandler.DeregisterGlobal(NavigationCommands.IncreaseZoom);
			CommandHandler.DeregisterGlobal(NavigationCommands.DecreaseZoom);
		}

		/// <summary>
		/// Activation starts a tree build without awaiting it. InitializeTrees returns at once if
		/// the refresh lock is held.
		/// </summary>
		protected override async void OnPropertyChanged(PropertyName property)
		{
			if (property.Equals(() => IsActive))
			{
				if (IsActive)
				{
					InitializeTrees();
				}
			}
			else if (property.Equals(() => TeachPosition))
			{
				// This copies the current position only while teach mode is on, but the write
				// below also runs when teach mode is turned off, so a position taught while
				// teaching reaches the controller.
				ApplyCurrentPosition();

				if ((EditedPosition?.IsEditing ?? false) && EditedPosition?.Model != null)
				{
					await SetPositionData(EditedPosition);
				}
			}
			else if (property.Equals(() => EditedPosition))
			{
				// Relative modes use a symmetric range, so the limits depend on the edited node's
				// mode.
				RefreshPositionLimits();
			}

			// Runs last, so listeners see the limits and position data that were just refreshed.
			base.OnPropertyChanged(property);
		}

		protected override void OnOptionChanged(PropertyName property)
		{
			base.OnOptionChanged(property);

			// Completing with false releases InitializeTrees from waiting for the controller cache
			// to reach 100 percent.
			if (property.Equals(() => Options.IsGodModeActive) && Options.IsGodModeActive)
			{
				_cacheCompletion.TrySetResult(false);
			}
		}

		/// <summary>
		/// Clamps to 0.2..2 and notifies only on a change. Example: 2.5 becomes 2 and 0.1 becomes
		/// 0.2.
		/// </summary>
		private void SetZoomLevel(double value)
		{
			if (value < ZoomMinimum)
			{
				value = ZoomMinimum;
			}

			if (value > ZoomMaximum)
			{
				value = ZoomMaximum;
			}

			if (value != _zoomLevel)
			{
				_zoomLevel = value;
				OnPropertyChanged(() => ZoomLevel);
			}
		}

		private void IncreaseZoomLevel()
		{
			// Steps up to the next tenth. Example: 1.25 gives floor(12.5) = 12, plus 1 = 13, and
			// 13 / 10 = 1.3.
			SetZoomLevel((Math.Floor(_zoomLevel * 10) + 1) / 10);
		}

		private void DecreaseZoomLevel()
		{
			// Steps down to the previous tenth. Example: 1.25 gives ceiling(12.5) = 13, minus 1 =
			// 12, and 12 / 10 = 1.2.
			SetZoomLevel((Math.Ceiling(_zoomLevel * 10) - 1) / 10);
		}

		/// <summary>
		/// Execute calls this before running its action, so the snapshot holds the state before the
		/// edit. Clearing redo means redo is only possible directly after undos.
		/// </summary>
		private void AddUndo()
		{
			_undoStack.Push(CreatePositionsCopy());
			_redoStack.Clear();
		}

		/// <summary>
		/// The current state is pushed onto redo before the popped snapshot is applied, so Redo can
		/// return to it. An empty undo stack does nothing.
		/// </summary>
		private async Task Undo()
		{
			try
			{
				await _refreshSemaphore.WaitAsync();
				Mouse.OverrideCursor = Cursors.Wait;

				if (_undoStack.Any())
				{
					_redoStack.Push(CreatePositionsCopy());
					await ApplyPositions(_undoStack.Pop());
					Trees.First().Root.IsHighlighted = true;
				}
			}
			finally
			{
				// Runs in finally, so a failed apply still clears the wait cursor and frees the
				// refresh lock for the next edit.
				Mouse.OverrideCursor = null;
				_refreshSemaphore.Release();
			}
		}

		/// <summary>
		/// Mirrors Undo: the current state goes onto the undo stack before the redo snapshot is
		/// applied.
		/// </summary>
		private async Task Redo()
		{
			try
			{
				await _refreshSemaphore.WaitAsync();
				Mouse.OverrideCursor = Cursors.Wait;

				if (_redoStack.Any())
				{
					_undoStack.Push(CreatePositionsCopy());
					await ApplyPositions(_redoStack.Pop());
					Trees.First().Root.IsHighlighted = true;
				}
			}
			finally
			{
				Mouse.OverrideCursor = null;
				_refreshSemaphore.Release();
			}
		}

		/// <summary>
		/// Takes the cache semaphore synchronously, blocking the caller until the cache is free.
		/// Each record is cloned, so later edits to the cached objects do not change the snapshot.
		/// </summary>
		private Dictionary<int, PositionData> CreatePositionsCopy()
		{
			try
			{
				_cacheSemaphore.Wait();
				var copy = new Dictionary<int, PositionData>(_positionCache.Count);

				foreach (var entry in _positionCache)
				{
					copy.Add(entry.Key, entry.Value.Clone());
				}

				return copy;
			}
			finally
			{
				_cacheSemaphore.Release();
			}
		}

		private bool CanPrependTo(CourseTreeNode target)
		{
			return IsContinuousSelection;
		}

		/// <summary>
		/// The target must be the end of a queue (no Next1) and not a duplicate reference, since
		/// duplicates carry no successors of their own.
		/// </summary>
		private bool CanAppendTo(CourseTreeNode target)
		{
			return IsContinuousSelection && target.Next1 == null && !target.IsDuplicate;
		}

		private bool CanCreateTransitionAt(CourseTreeNode target)
		{
			return IsContinuousSelection && target.Next1 != null && target.Next2 == null;
		}

		private bool AnyNodeSelected()
		{
			return SelectedNodes.Count > 0;
		}

		private bool SingleNodeSelected()
		{
			return SelectedNodes.Count == 1;
		}

		private bool IsUnique(CourseTreeNode node)
		{
			// True when no other node in any tree refers to the same position index. A position
			// that also appears as a duplicate elsewhere is therefore not unique.
			return !Trees.SelectMany(x => x.Root).Any(x => x != node && x.Model.Index == node.Model.Index);
		}
	}
}
