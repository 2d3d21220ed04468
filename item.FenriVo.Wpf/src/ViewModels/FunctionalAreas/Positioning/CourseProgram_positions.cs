/*
 * Builds and edits the trees of position nodes for the course program view model. Position records
 * reach a shared cache through PositionChanged or GetPositionData, and a semaphore guards that
 * cache. RefreshTrees turns the cache into trees and reuses existing node objects. The tree edits
 * (move, copy, link, delete, transitions) rewire Next1/Next2 links on nodes and then write the
 * changed records back through the service. Most of these edits run inside Execute, which takes
 * the refresh lock, shows a wait cursor and pushes an undo snapshot first. Selection is an
 * observable set whose changes drive node flags, the common root and EditedPosition, which is
 * either a single node or a multi-edit wrapper.
 */
using item.EvsaLin;
using item.FenriVo.Models.DataObjects;
using item.FenriVo.Models.InitialOperation;
using item.FenriVo.Models.Positioning;
using item.FenriVo.Translation;
using item.FenriVo.Wpf.Controls;
using item.FenriVo.Wpf.ViewModels.FunctionalAreas.ParameterPages.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TriniDat.AFW.Shared;
using TriniDat.AFW.Wpf;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning
{
	public partial class CourseProgram
	{
		public ObservableHashSet<CourseTreeNode> SelectedNodes { get; private set; } = new ObservableHashSet<CourseTreeNode>();

		/// <summary>
		/// Every node created by CreateTreeNode gets these same instances, so RefreshTriggerStatus
		/// updates the trigger state of all nodes through one object.
		/// </summary>
		public BoolData IsNext1Active { get; private set; } = new BoolData();

		public BoolData IsNext2Active { get; private set; } = new BoolData();

		/// <summary>
		/// Anchor for range selection. It is cleared when that node leaves the selection.
		/// </summary>
		public CourseTreeNode RecentlySelectedNode { get; private set; }

		/// <summary>
		/// The setter also raises IsContinuousSelection, because that value is derived from this
		/// one.
		/// </summary>
		public CourseTreeNode SelectedCommonRoot
		{
			get { return _selectedCommonRoot; }
			private set
			{
				if (_selectedCommonRoot != value)
				{
					_selectedCommonRoot = value;
					OnPropertyChanged(() => SelectedCommonRoot);
					OnPropertyChanged(() => IsContinuousSelection);
				}
			}
		}

		/// <summary>
		/// True when CourseTree.GetCommonRoot finds one root for the whole selection; the move,
		/// copy and link drop commands require it.
		/// </summary>
		public bool IsContinuousSelection
		{
			get { return SelectedCommonRoot != null; }
		}

		public DragDropEffects DraggingEffect
		{
			get { return _draggingEffect; }
			set
			{
				if (_draggingEffect != value)
				{
					_draggingEffect = value;
					OnPropertyChanged(() => DraggingEffect);
				}
			}
		}

		public TranslatedString Next1Trigger
		{
			get { return _next1Trigger; }
			private set
			{
				_next1Trigger = value;
				OnPropertyChanged(() => Next1Trigger);
			}
		}

		public TranslatedString Next2Trigger
		{
			get { return _next2Trigger; }
			private set
			{
				_next2Trigger = value;
				OnPropertyChanged(() => Next2Trigger);
			}
		}

		public CourseTreeNode NewPosition
		{
			get { return _newPosition; }
			private set
			{
				_newPosition = value;
				OnPropertyChanged(() => NewPosition);
			}
		}

		public Dictionary<int, ComboBoxEntry> SelectableTriggers { get; private set; } = new Dictionary<int, ComboBoxEntry>();

		public ObservableCollection<CourseTree> Trees { get; private set; } = new ObservableCollection<CourseTree>();

		/// <summary>
		/// Position indices already placed as non-duplicate nodes during the current build. A
		/// second occurrence of an index becomes a childless duplicate, which also stops the
		/// recursion on cyclic links.
		/// </summary>
		private readonly HashSet<int> _nodeIndex = new HashSet<int>();
		/// <summary>
		/// Records keyed by position index that mirror the controller; every access goes through
		/// _cacheSemaphore.
		/// </summary>
		private PositionDictionary _positionCache = new PositionDictionary();
		/// <summary>
		/// Completed when the cache percentage reaches 100 or god mode is switched on. It is
		/// replaced once the percentage drops after completion.
		/// </summary>
		private TaskCompletionSource<bool> _cacheCompletion = new TaskCompletionSource<bool>();
		private readonly SemaphoreSlim _cacheSemaphore = new SemaphoreSlim(1, 1);
		/// <summary>
		/// Serializes tree builds, undo/redo and Execute actions.
		/// </summary>
		private readonly SemaphoreSlim _refreshSemaphore = new SemaphoreSlim(1, 1);
		private readonly SemaphoreSlim _selectionSemaphore = new SemaphoreSlim(1, 1);

		/// <summary>
		/// Set while PositionChanged writes controller data into cached records, so the
		/// model-change handlers ignore those changes instead of writing them back.
		/// </summary>
		private bool _updatingPositionCache;
		/// <summary>
		/// Guards the two-way sync between DesiredPosition and the edited node's Position against
		/// echoing.
		/// </summary>
		private bool _updatingDesiredPosition;
		private void SelectedNodesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (CourseTreeNode node in e.NewItems)
				{
					node.IsSelected = true;
				}
			}

			if (e.OldItems != null)
			{
				foreach (CourseTreeNode node in e.OldItems)
				{
					node.IsSelected = false;
					if (RecentlySelectedNode == node)
					{
						RecentlySelectedNode = null;
					}
				}
			}

			// Recomputed after every change, so the drag and drop predicates always see the
			// current selection's root.
			SelectedCommonRoot = CourseTree.GetCommonRoot(SelectedNodes);
		}

		private async Task SetEditedPosition(CourseTreeNode position)
		{
			// The helper objects can produce read conflicts.
			await _selectionSemaphore.WaitAsync();

			try
			{
				// Teach mode is switched off before the edited node changes, so a taught position
				// is never applied to the next node.
				TeachPosition = false;

				if (EditedPosition != null)
				{
					EditedPosition.IsEditing = false;
					// The old node is unsubscribed before the field changes, so its later model
					// changes no longer count as edits.
					EditedPosition.ModelPropertyChanged -= OnEditedPositionModelChanged;
				}

				_editedPosition = position;

				if (EditedPosition != null)
				{
					EditedPosition.ModelPropertyChanged += OnEditedPositionModelChanged;

					// A multi-edit wrapper has no single position to mirror into DesiredPosition.
					if (!(EditedPosition is MultiEditTreeNode))
					{
						RefreshDesiredPosition();
					}
				}
				else
				{
					HelpResource = "PositioningCourseProgramHelp";
				}
			}
			finally
			{
				_selectionSemaphore.Release();
			}

			// Raised after the semaphore is released.
			OnPropertyChanged(() => EditedPosition);
		}

		private async Task InitializeTrees()
		{
			// Returns at once when the refresh lock is held, so an activation during an edit or
			// another build does not queue a second build. Otherwise it waits for the cache to be
			// complete before building.
			if (_refreshSemaphore.CurrentCount > 0)
			{
				try
				{
					await _refreshSemaphore.WaitAsync();
					await _cacheCompletion.Task;
					await RecreateTrees();
				}
				finally
				{
					_refreshSemaphore.Release();
				}
			}
		}

		private async Task RecreateTrees()
		{
			await RefreshTrees();

			var firstTree = Trees.FirstOrDefault();
			// The first tree's root is selected only when nothing is selected, so a rebuild keeps
			// an existing selection.
			if (firstTree != null && SelectedNodes.Count == 0)
			{
				SelectedNodes.Add(firstTree.Root);
				RecentlySelectedNode = firstTree.Root;
				firstTree.Root.IsHighlighted = true;
			}
		}

		/// <summary>
		/// The cache is emptied under its lock. Then every node is unlinked and unsubscribed so
		/// stale nodes cannot write to the controller, and EditedPosition is cleared before the
		/// selection and the trees.
		/// </summary>
		private async void ClearTrees()
		{
			try
			{
				await _cacheSemaphore.WaitAsync();
				_positionCache.Clear();
			}
			finally
			{
				_cacheSemaphore.Release();
			}

			foreach (var node in Trees.SelectMany(x => x.Root))
			{
				node.SetNewData(null);
				node.Next1 = null;
				node.Next2 = null;
				node.PropertyChanged -= OnPositionPropertyChanged;
				node.ModelPropertyChanged -= OnPositionModelChanged;
			}

			EditedPosition = null;
			SelectedNodes.Clear();
			Trees.Clear();
			_nodeIndex.Clear();
		}
		private async Task CreateTree()
		{
			// AddRootNodeCommand requires NewPosition, which exists only while a free index
			// exists, so GetNextIndex does not return -1 here.
			var node = await CreateTreeNode();

			Select(node, false);
			await SetPositionData(node);
			// The prepared node is regenerated after the write because the new root has just taken
			// the old free index.
			await GenerateNewPosition();

			Trees.Add(new CourseTree(node));
		}

		private async Task DeleteAllPositions()
		{
			await _cacheSemaphore.WaitAsync();

			try
			{
				// The local cache is cleared before the controller delete. Home and start are then
				// set to 0 and the trees rebuilt.
				_positionCache.Clear();
			}
			finally
			{
				_cacheSemaphore.Release();
			}

			await _service.DeleteAllPositions();
			Model.HomePosition.Value = 0;
			Model.StartPosition.Value = 0;
			await RecreateTrees();
		}

		private async Task<CourseTreeNode> CreateTreeNode()
		{
			var index = await GetNextIndex();
			return await CreateTreeNode(index);
		}

		/// <summary>
		/// Recursive. The node objects from the previous trees, grouped by index, are reused so the
		/// same instances stay in the view. New nodes get the current trigger labels, the shared
		/// flags and model properties, and event subscriptions.
		/// </summary>
		private async Task<CourseTreeNode> CreateTreeNode(int index, Dictionary<int, List<CourseTreeNode>> existingNodes = null)
		{
			CourseTreeNode node = null;

			if (existingNodes != null && existingNodes.TryGetValue(index, out List<CourseTreeNode> reUsables) && reUsables.Count > 0)
			{
				node = reUsables[0];
				reUsables.RemoveAt(0);
			}

			if (node == null)
			{
				node = new CourseTreeNode(index);
				node.Next1Trigger = GetTriggerLabel(Model.Next1.Value);
				node.Next2Trigger = GetTriggerLabel(Model.Next2.Value);
				node.IsNext1Active = IsNext1Active;
				node.IsNext2Active = IsNext2Active;
				node.StartPosition = Model.StartPosition;
				node.HomePosition = Model.HomePosition;
				node.ActiveWaypoint = Model.ActiveWaypoint;
				node.IsMoving = Model.IsMovingToWaypoint;
				node.PropertyChanged += OnPositionPropertyChanged;
				node.ModelPropertyChanged += OnPositionModelChanged;
			}

			PositionData data; 

			// The first occurrence of an index loads its record, marks the index and recurses into
			// its successors. Later occurrences become duplicates without children. Example: links
			// 1→2→1 give node 1, node 2 and a duplicate leaf 1.
			if (!_nodeIndex.Contains(index))
			{
				data = await GetPositionData(index);
				_nodeIndex.Add(index);

				node.Next1 = data?.IndexNext1 == null ? null : await CreateTreeNode((int)data.IndexNext1, existingNodes);
				node.Next2 = data?.IndexNext2 == null ? null : await CreateTreeNode((int)data.IndexNext2, existingNodes);
				node.IsDuplicate = false;
			}
			else
			{
				data = await GetPositionData(index);
				node.Next1 = null;
				node.Next2 = null;
				node.IsDuplicate = true;
			}

			// In god mode a missing record is replaced by an empty one so the node can still be
			// shown; without god mode the node keeps no data.
			if (data == null && Options.IsGodModeActive)
			{
				data = new PositionData(index);
			}

			if (data != null)
			{
				node.SetNewData(data);
				node.PositionIndex = data.Index;
			}

			return node;
		}

		private async Task RefreshTrees()
		{
			// While disconnected in god mode, no controller data exists, so only the prepared node
			// is regenerated.
			if (!_service.IsConnected && Options.IsGodModeActive)
			{
				await GenerateNewPosition();
				return;
			}

			_nodeIndex.Clear();

			// Reusable nodes come from the current trees, non-duplicates first, and exclude nodes
			// whose shown index differs from their model's index because an index change is
			// pending. They are grouped by index so each index hands out its nodes in that order.
			var existingNodes = Trees
				.OrderBy(x => x.Root.PositionIndex)
				.SelectMany(x => x.Root)
				.OrderBy(x => x.IsDuplicate)
				.Where(x => x.PositionIndex == x.Model.Index)
				.GroupBy(x => x.PositionIndex)
				.ToDictionary(x => x.Key, x => x.ToList());

			// Get all position from the controller and fill in the blanks.

			List<PositionData> positions = _positionCache.Values.OrderBy(x => x.Index).ToList();
			// A position starts out as a root candidate and stops being one once any record
			// references it as Next1 or Next2.
			Dictionary<int, PositionData> remainingPositions = positions.ToDictionary(x => x.Index);
			List<CourseTreeNode> roots = new List<CourseTreeNode>();

			foreach (var position in positions)
			{
				if (position.IndexNext1 != null)
				{
					remainingPositions.Remove((int)position.IndexNext1);
				}

				if (position.IndexNext2 != null)
				{
					remainingPositions.Remove((int)position.IndexNext2);
				}
			}

			foreach (var position in remainingPositions.Values)
			{
				if (!_nodeIndex.Contains(position.Index))
				{
					roots.Add(await CreateTreeNode(position.Index, existingNodes));
				}
			}

			// The second pass places positions that are reachable only through cycles, where every
			// record is referenced. Example: with 1→2→1 neither is a candidate, so 1, the lowest
			// unplaced index, becomes a root.
			foreach (var position in positions)
			{
				if (!_nodeIndex.Contains(position.Index))
				{
					roots.Add(await CreateTreeNode(position.Index, existingNodes));
				}
			}

			// Nodes left over in the reuse pool no longer appear in any tree, so they are
			// deselected and unsubscribed.
			foreach (var reUsableNode in existingNodes.SelectMany(x => x.Value))
			{
				SelectedNodes.Remove(reUsableNode);
				reUsableNode.PropertyChanged -= OnPositionPropertyChanged;
				reUsableNode.ModelPropertyChanged -= OnPositionModelChanged;
			}

			UpdateTreeData(roots);
			await GenerateNewPosition();
			// The can-execute results depend on the tree shape, so WPF is asked to re-query them.
			CommandManager.InvalidateRequerySuggested();
		}

		/// <summary>
		/// Keeps each existing CourseTree whose root index matches a new root and swaps in the new
		/// Root. New indices get new trees, and trees without a match are removed.
		/// </summary>
		private void UpdateTreeData(IEnumerable<CourseTreeNode> roots)
		{
			var sourceTrees = Trees.OrderBy(x => x.Root.PositionIndex).ToList();

			foreach (var root in roots)
			{
				var oldTree = sourceTrees.FirstOrDefault(x => x.Root.PositionIndex == root.PositionIndex);

				if (oldTree == null)
				{
					Trees.Add(new CourseTree(root));
				}
				else
				{
					sourceTrees.Remove(oldTree);
					oldTree.Root = root;
				}
			}

			foreach (var oldTree in sourceTrees)
			{
				Trees.Remove(oldTree);
			}
		}

		/// <summary>
		/// The previous prepared node is unlinked and unsubscribed. The new one is built at the
		/// next free index and then removed from the cache and from _nodeIndex, so its index still
		/// counts as free and unplaced until the node is stored.
		/// </summary>
		private async Task GenerateNewPosition()
		{
			if (NewPosition != null)
			{
				NewPosition.SetNewData(null);
				NewPosition.Next1 = null;
				NewPosition.Next2 = null;
				NewPosition.PropertyChanged -= OnPositionPropertyChanged;
				NewPosition.ModelPropertyChanged -= OnPositionModelChanged;
			}

			int index = await GetNextIndex();

			if (index > -1)
			{
				NewPosition = await CreateTreeNode(index);
				_positionCache.Remove(NewPosition.PositionIndex);
				_nodeIndex.Remove(NewPosition.PositionIndex);
			}
			else
			{
				NewPosition = null;
			}
		}

		private async Task<int> GetNextIndex()
		{
			try
			{
				await _cacheSemaphore.WaitAsync();
				// Returns -1 when the cache has no unused key.
				return _positionCache.HasUnusedKey ? _positionCache.FirstUnusedKey : -1;
			}
			finally
			{
				_cacheSemaphore.Release();
			}
		}

		/// <summary>
		/// A selected node is removed; an unselected one is added and becomes the range anchor.
		/// </summary>
		private async void ToggleSelection(CourseTreeNode node)
		{
			if (!SelectedNodes.Remove(node))
			{
				SelectedNodes.Add(node);
				RecentlySelectedNode = node;
			}

			node.IsHighlighted = true;

			if (EditedPosition != null)
			{
				// Yields until the dispatcher reaches idle priority, so pending work at higher
				// priorities, such as the change of the edited node, finishes before editing
				// restarts.
				await Dispatcher.CurrentDispatcher.InvokeAsync(() => { }, DispatcherPriority.ApplicationIdle);
			}

			if (SelectedNodes.Count > 0)
			{
				BeginEditing();
			}
			else
			{
				EndEditing();
			}
		}

		private void Select(CourseTreeNode node, bool beginEditing)
		{
			SelectedNodes.Clear();
			SelectedNodes.Add(node);
			RecentlySelectedNode = node;
			node.IsHighlighted = true;

			if (beginEditing)
			{
				BeginEditing();
			}
		}

		private void SelectMultiple(IEnumerable<CourseTreeNode> nodes)
		{
			SelectedNodes.Clear();
			SelectedNodes.UnionWith(nodes);
			// The last node becomes the range anchor; with no nodes BeginEditing returns early and
			// the selection stays empty.
			RecentlySelectedNode = nodes.LastOrDefault();
			BeginEditing();
		}

		private void SelectToggle(IEnumerable<CourseTreeNode> nodes)
		{
			foreach (var node in nodes)
			{
				if (!SelectedNodes.Remove(node))
				{
					SelectedNodes.Add(node);
					RecentlySelectedNode = node;
				}
			}

			if (SelectedNodes.Count > 0)
			{
				BeginEditing();
			}
			else
			{
				EndEditing();
			}
		}

		private void SelectRange(CourseTreeNode node, bool isAdditional)
		{
			if (RecentlySelectedNode != null)
			{
				// The range runs from the anchor. A plain range replaces the selection, and an
				// additional range adds to it.
				SelectRange(RecentlySelectedNode, node, !isAdditional);
			}
			else
			{
				SelectedNodes.Add(node);
				RecentlySelectedNode = node;
				node.IsHighlighted = true;
			}

			BeginEditing();
		}

		/// <summary>
		/// Selects the nodes of both parent chains but drops every shared ancestor except the first
		/// one in the intersection. If the chains share no node, as with nodes in different trees,
		/// nothing changes.
		/// </summary>
		private void SelectRange(CourseTreeNode start, CourseTreeNode end, bool clearCurrentSelection)
		{
			var startParents = start.GetParents(true).ToList();
			var endParents = end.GetParents(true).ToList();
			var nodes = startParents.Intersect(endParents).ToList();

			if (nodes.Any())
			{
				var selection = startParents.Union(endParents).Except(nodes.Skip(1));

				if (clearCurrentSelection)
				{
					SelectedNodes.Clear();
				}

				SelectedNodes.UnionWith(selection);

				RecentlySelectedNode = start;
				end.IsHighlighted = true;
			}
		}

		private void SelectAll()
		{
			SelectedNodes.UnionWith(Trees.SelectMany(x => x.Root));
			BeginEditing();
		}

		private void DeselectAll()
		{
			SelectedNodes.Clear();
			EditedPosition = null;
		}

		/// <summary>
		/// Several selected nodes are edited together through a MultiEditTreeNode wrapper, and a
		/// single node is edited directly.
		/// </summary>
		private void BeginEditing(bool changeFocus = false)
		{
			if (SelectedNodes.Count == 0)
			{
				return;
			}

			if (SelectedNodes.Count > 1)
			{
				EditedPosition = new MultiEditTreeNode(SelectedNodes);
			}
			else
			{
				EditedPosition = SelectedNodes.First();
			}

			EditedPosition.IsEditing = true;
			HasEditFocus = changeFocus;
			HelpResource = "PositioningCoursePositionHelp";
		}

		private void EndEditing()
		{
			if (EditedPosition != null)
			{
				// Highlights the range anchor if there is one, otherwise the edited node, so the
				// highlight stays on a visible node after editing ends.
				if (RecentlySelectedNode != null)
				{
					RecentlySelectedNode.IsHighlighted = true;
				}
				else
				{
					EditedPosition.IsHighlighted = true;
				}

				EditedPosition = null;
			}
		}

		private async Task SetPositionData(CourseTreeNode node)
		{
			if (node is MultiEditTreeNode multiNode)
			{
				// Each wrapped node's model is written in parallel.
				await Task.WhenAll(multiNode.Nodes.Select(x => _service.SetPositionData(x.Model)));
				return;
			}

			// Once the prepared node is stored its index is used, so NewPosition is cleared.
			if (node == NewPosition)
			{
				NewPosition = null;
			}

			if (!_service.IsConnected && Options.IsGodModeActive)
			{
				return;
			}

			await _service.SetPositionData(node.Model);
		}

		/// <summary>
		/// Runs when a node's PositionIndex no longer equals its model's Index, which means a new
		/// index was entered. A node for the new index is built, takes the old node's place and
		/// gets the old node as Next1, and then the old node is removed from the chain.
		/// </summary>
		private Task SetPositionIndex(CourseTreeNode node)
		{
			if (node.PositionIndex == node.Model?.Index) return Task.FromResult(0);

			return Execute(async () =>
			{
				var parent = node.Parent;
				var newNode = await CreateTreeNode(node.PositionIndex);
				Select(newNode, false);

				AttachNodeAsParent(newNode, node);
				DetachNode(node);

				// A non-duplicate is written with its new links. A duplicate that now has a
				// successor is turned back into a regular node because it heads a chain.
				if (!newNode.IsDuplicate)
				{
					await SetPositionData(newNode);
				}
				else if (newNode.Next1 != null)
				{
					// If the new node isn't the last element of the queue anymore,
					// restore its duplicate state. 

					newNode.IsDuplicate = false;
				}

				// The old index cannot be reused if any tree contains the index (can happen if it is a duplicate).

				if (IsUnique(node))
				{
					// Home and start follow the index change only when the old index is no longer
					// referenced. Example: index 3 changed to 7 with home at 3 moves home to 7 and
					// deletes record 3.
					if (Model.HomePosition.Value == node.Model.Index)
					{
						Model.HomePosition.Value = newNode.PositionIndex;
					}

					if (Model.StartPosition.Value == node.Model.Index)
					{
						Model.StartPosition.Value = newNode.PositionIndex;
					}

					await _service.DeletePosition(node.Model.Index);
				}

				// The parent is written again because its successor index has changed.
				if (parent != null)
				{
					await SetPositionData(parent);
				}

				await RefreshTrees();
			});
		}

		private void CutPositions(IEnumerable<CourseTreeNode> nodes)
		{
			CopyPositions(nodes);
			DeletePosition(nodes);
		}

		private void CopyPositions(IEnumerable<CourseTreeNode> nodes)
		{
			// Distinct removes repeated records, for example several duplicate nodes sharing one
			// record, before the list goes to the clipboard under the custom format name.
			var data = nodes.Select(x => x.Model).Distinct().ToList();
			Clipboard.SetData("FenriVoPositionData", data);
		}

		private bool CanPaste()
		{
			return Clipboard.GetData("FenriVoPositionData") is List<PositionData>;
		}

		private Task PastePositions()
		{
			var clipboardData = Clipboard.GetData("FenriVoPositionData");

			if (clipboardData is not List<PositionData> data)
			{
				return Task.FromResult(0);
			}

			// Pasted records get fresh indices through CreateTreeNodes. The new nodes are selected
			// and added as separate trees before everything is saved.
			return Execute(async () =>
			{
				var nodes = await CreateTreeNodes(data);
				SelectMultiple(nodes.SelectMany(x => x));

				foreach (var node in nodes)
				{
					AttachTree(node);
				}

				await SaveChangedPositions();
			});
		}

		/// <summary>
		/// Gives each record the next unused index and rewrites its links. A link is kept only if
		/// it pointed inside the source set, and Next2 moves up when Next1 is missing. Example:
		/// records 4→5 and 5→9 with free keys 10 and 11 become 10→11 and 11 with no link, and 10 is
		/// the only unconnected index.
		/// </summary>
		private async Task<IEnumerable<CourseTreeNode>> CreateTreeNodes(IEnumerable<PositionData> source)
		{
			var mapping = new Dictionary<int, int>();
			var unconnected = new HashSet<int>();

			var positions = source.Distinct().OrderBy(x => x.Index).ToList();

			await _cacheSemaphore.WaitAsync();

			try
			{
				var unusedKeys = _positionCache.UnusedKeys;

				foreach (var position in positions)
				{
					if (mapping.ContainsKey(position.Index))
					{
						// Thrown when two records that survived Distinct still carry the same
						// index, because the link mapping would be ambiguous.
						throw new InvalidOperationException();
					}

					var index = unusedKeys.Dequeue();
					mapping[position.Index] = index;
					unconnected.Add(index);

					position.SetIndex(index);
					_positionCache.Add(index, position);
				}

				foreach (var position in positions)
				{
					if (position.IndexNext1 != null && mapping.TryGetValue((int)position.IndexNext1, out int mapped))
					{
						position.IndexNext1 = mapped;
						unconnected.Remove(mapped);
					}
					else
					{
						position.IndexNext1 = null;
					}

					if (position.IndexNext2 != null && mapping.TryGetValue((int)position.IndexNext2, out mapped))
					{
						position.IndexNext2 = mapped;
						unconnected.Remove(mapped);
					}
					else
					{
						position.IndexNext2 = null;
					}

					// It is not allowed to have a second next position if the first one is missing.

					if (position.IndexNext2 != null && position.IndexNext1 == null)
					{
						position.IndexNext1 = position.IndexNext2;
						position.IndexNext2 = null;
					}
				}
			}
			finally
			{
				_cacheSemaphore.Release();
			}

			List<CourseTreeNode> roots = new List<CourseTreeNode>();

			// Chain heads are built first so their chains follow them. The second loop places
			// records that are reachable only through cycles.
			foreach (var index in unconnected)
			{
				if (!_nodeIndex.Contains(index))
				{
					roots.Add(await CreateTreeNode(index));
				}
			}

			foreach (var index in mapping.Values)
			{
				if (!_nodeIndex.Contains(index))
				{
					roots.Add(await CreateTreeNode(index));
				}
			}

			return roots;
		}

		private Task<IEnumerable<CourseTreeNode>> DuplicateNodes(IEnumerable<CourseTreeNode> nodes)
		{
			// The models are cloned, so changing indices and links during the copy leaves the
			// originals untouched.
			var sequence = nodes.Select(x => x.Model.Clone()).OrderBy(x => x.Index);
			return CreateTreeNodes(sequence);
		}

		private Task ResetPosition(IEnumerable<CourseTreeNode> nodes)
		{
			return Execute(async () =>
			{
				var items = nodes.Select(node => _service.ResetPosition(node.PositionIndex));

				await Task.WhenAll(items);
				// The rebuild replaces the node objects, so editing is restarted to bind
				// EditedPosition to the current selection.
				await RefreshTrees();

				if (EditedPosition != null)
				{
					BeginEditing();
				}
			});
		}

		private Task DeletePosition(IEnumerable<CourseTreeNode> nodes)
		{
			// Deleting every node needs confirmation. The lowest index is then kept and reset
			// rather than deleted.
			var isDeletingAllNodes = nodes.Count() == Trees.SelectMany(x => x.Root).Count();

			if (isDeletingAllNodes && Message.Show("Confirm_DeleteLastRootNode", "Title_Information",
				MessageButton.YesNo) != MessageResult.Accept)
			{
				return Task.FromResult(0);
			}

			// In order to not leave any holes we need to use the lowest position index used.

			var minIndex = isDeletingAllNodes
				? Trees.SelectMany(x => x.Root).Select(x => x.PositionIndex).Min()
				: Trees.SelectMany(x => x.Root).Except(nodes).Select(x => x.PositionIndex).Min();

			// Any stops at the first refusal, so one declined prompt cancels the whole delete and
			// no later node is asked about.
			if (nodes.Any(x => ResetSpecialPosition(x, minIndex)))
			{
				// Cancel operation if the user decided to not break the integrity of the special positions.

				return Task.FromResult(0);
			}

			return Execute(async () =>
			{
				EndEditing();

				// Caching parents so that we can update the queue tree after the model has been removed from the controller.

				var parents = nodes.Where(x => x.Parent != null).Select(x => x.Parent).Distinct().ToList();

				foreach (var root in CourseTree.FindRoots(nodes))
				{
					DetachNodes(root, nodes);
				}

				// When we are deleting all nodes we have to reserve the last one to not create holes in the
				// position list of the controller memory. 

				var positions = nodes.OrderByDescending(x => x.PositionIndex).Take(nodes.Count() - (isDeletingAllNodes ? 1 : 0));
				await Task.WhenAll(positions.Select(DeleteInternal));

				if (isDeletingAllNodes)
				{
					await _service.DeletePosition(minIndex);
					await _service.ResetPosition(minIndex);
				}

				// Only parents that were not themselves deleted are written with their new links.
				await Task.WhenAll(parents.Except(nodes).Select(SetPositionData));
				await RefreshTrees();
			});
		}

		private async Task DeleteInternal(CourseTreeNode node)
		{
			SelectedNodes.Remove(node);
			node.PropertyChanged -= OnPositionPropertyChanged;
			node.ModelPropertyChanged -= OnPositionModelChanged;

			// A duplicate has no record of its own, so it is unsubscribed and deselected but
			// nothing is sent to the controller.
			if (node.IsDuplicate) return;

			// Check if we have to update the definitions only.

			if (!IsUnique(node))
			{
				// Another node still refers to this index, so only the record's definition is
				// written instead of deleting it.
				await _service.SetPositionData(node.Model);
				return;
			}

			await _service.DeletePosition(node.Model.Index);
		}

		/// <summary>
		/// Returns true to cancel the delete. A node already at the target index, or a duplicate,
		/// leaves home and start alone.
		/// </summary>
		private bool ResetSpecialPosition(CourseTreeNode node, int newIndex)
		{
			if (node.PositionIndex == newIndex) return false;

			if (!node.IsDuplicate && node.IsHomePosition)
			{
				if (Message.Show("Confirm_ResetHomePosition", "Title_Information", MessageButton.OKCancel) == MessageResult.Accept)
				{
					Model.HomePosition.Value = newIndex;
				}
				else
				{
					return true;
				}
			}

			if (!node.IsDuplicate && node.IsStartPosition)
			{
				if (Message.Show("Confirm_ResetStartPosition", "Title_Information", MessageButton.OKCancel) == MessageResult.Accept)
				{
					Model.StartPosition.Value = newIndex;
				}
				else
				{
					return true;
				}
			}

			return false;
		}

		private Task SetTransitionTypeToStatic(CourseTreeNode node)
		{
			return Execute(async () =>
			{
				var changedNodes = new List<CourseTreeNode>() { node };

				// A static transition needs a Next1; a missing one is created and stored together
				// with the node.
				if (node.Next1 == null)
				{
					node.Next1 = await CreateTreeNode();
					changedNodes.Add(node.Next1);
				}

				if (node.Next2 != null)
				{
					// Only the model link is cleared. The former Next2 chain stays in the cache
					// unreferenced, so the rebuild shows it as its own tree.
					node.Model.IndexNext2 = null;
				}

				await Task.WhenAll(changedNodes.Select(SetPositionData));
				await RefreshTrees();
			});
		}

		private Task SetTransitionTypeToDynamic(CourseTreeNode node)
		{
			return Execute(async () =>
			{
				var changedNodes = new List<CourseTreeNode>() { node };

				if (node.Next1 == null)
				{
					node.Next1 = await CreateTreeNode();
					changedNodes.Add(node.Next1);
				}

				if (node.Next2 == null)
				{
					node.Next2 = await CreateTreeNode();
					changedNodes.Add(node.Next2);
				}

				await Task.WhenAll(changedNodes.Select(SetPositionData));
				await RefreshTrees();
			});
		}

		private Task SetTransitionTypeToNone(CourseTreeNode node)
		{
			return Execute(async () =>
			{
				// Clearing the model links detaches both successor chains. Their records remain,
				// so they reappear as separate roots after RefreshTrees.
				if (node.Next1 != null)
				{
					node.Model.IndexNext1 = null;
				}

				if (node.Next2 != null)
				{
					node.Model.IndexNext2 = null;
				}

				await SetPositionData(node);
				await RefreshTrees();
			});
		}

		private async Task AddTransition(CourseTreeNode position)
		{
			// Steps up one level: no transition becomes static and static becomes dynamic, while
			// dynamic stays as it is.
			if (position.Next1 == null)
			{
				await SetTransitionTypeToStatic(position);
			}
			else if (position.Next2 == null)
			{
				await SetTransitionTypeToDynamic(position);
			}
		}

		private async Task RemoveTransition(CourseTreeNode position)
		{
			// Steps down one level: dynamic becomes static and static becomes none.
			if (position.Next2 != null)
			{
				await SetTransitionTypeToStatic(position);
			}
			else if (position.Next1 != null)
			{
				await SetTransitionTypeToNone(position);
			}
		}

		private void RefreshDesiredPosition()
		{
			if (!_updatingDesiredPosition)
			{
				try
				{
					// The flag stops DesiredPositionChanged from writing this value straight back
					// into the node.
					_updatingDesiredPosition = true;
					DesiredPosition.Value = EditedPosition.Model.Position;
				}
				finally
				{
					_updatingDesiredPosition = false;
				}
			}
		}

		private void ApplyCurrentPosition()
		{
			// The current position is taken over only while teach mode is on and the edited node
			// is being edited.
			if (TeachPosition && (EditedPosition?.IsEditing ?? false))
			{
				EditedPosition.Model.Position = Model.CurrentPosition.Value;
			}
		}

		private TranslatedString GetTriggerLabel(int value)
		{
			// A value of 0, or one that is not in the trigger list, has no label and gives null.
			if (value > 0 && SelectableTriggers.TryGetValue(value, out var entry))
			{
				return entry.Name;
			}

			return null;
		}

		private void RefreshSelectableTriggers()
		{
			SelectableTriggers = Model.ProductData.Controller?.IsBLSeries ?? false 
				? DigitalInput.DropDownWayPointsBLSeries.ToDictionary(x => x.Value)
				: DigitalInput.DropDownWayPointsCSeries.ToDictionary(x => x.Value);
			OnPropertyChanged(() => SelectableTriggers);
		}

		private void RefreshTriggerStatus()
		{
			// Trigger values are bit masks, and a trigger is active only when all of its bits are
			// set in the inputs. Example: Next1 = 6 with inputs 7 gives 7 & 6 = 6, which is
			// active; with inputs 5 it gives 4, which is inactive.
			IsNext1Active.Value = Model.Next1.Value > 0 &&
				(Model.DigitalInputs.Value & Model.Next1.Value) == Model.Next1.Value;
			IsNext2Active.Value = Model.Next2.Value > 0 &&
				(Model.DigitalInputs.Value & Model.Next2.Value) == Model.Next2.Value;
		}

		private void DigitalInputsPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(Model.DigitalInputs.Value))
			{
				RefreshTriggerStatus();
			}
		}

		private void Next1PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyEquals(() => Model.Next1.Value))
			{
				// The label is computed once and pushed to every node, so each node shows the same
				// Next1 trigger.
				var label = GetTriggerLabel(Model.Next1.Value);

				foreach (var node in Trees.SelectMany(x => x.Root))
				{
					node.Next1Trigger = label;
				}

				RefreshTriggerStatus();
			}
		}

		private void Next2PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyEquals(() => Model.Next2.Value))
			{
				var label = GetTriggerLabel(Model.Next2.Value);

				foreach (var node in Trees.SelectMany(x => x.Root))
				{
					node.Next2Trigger = label;
				}

				RefreshTriggerStatus();
			}
		}

		private void ProductDataChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyEquals(() => Model.ProductData.Controller))
			{
				RefreshSelectableTriggers();
			}
		}

		/// <summary>
		/// Walks from root along Next1 through ignored nodes and stacks each Next2 branch. It
		/// yields, depth first, the first non-ignored nodes beyond them, which take over when the
		/// ignored nodes are removed. Example: root R ignored, with Next1 A and Next2 B, yields A
		/// and then B.
		/// </summary>
		private IEnumerable<CourseTreeNode> FindAdjacentNodes(CourseTreeNode root, IEnumerable<CourseTreeNode> ignoredNodes)
		{
			if (root == null)
			{
				throw new ArgumentNullException(nameof(root));
			}

			var test = new HashSet<CourseTreeNode>(ignoredNodes);
			var stack = new Stack<CourseTreeNode>();

			for (var node = root; node != null; node = test.Contains(node) ? node.Next1 : null) 
			{
				if (node.Next2 != null)
				{
					stack.Push(node.Next2);
				}

				stack.Push(node);
			}

			do
			{
				var node = stack.Pop();

				// Branches are stacked up before a node is handled so we have to check if we already popped
				// the last queue branch and only return a node if it is visible.

				if (stack.Any() && stack.Peek() == node.Next2)
				{
					stack.Pop();
					stack.Push(node);

					for (var branch = test.Contains(node) ? node.Next2 : null; branch != null; branch = test.Contains(branch) ? branch.Next1 : null)
					{
						if (branch.Next2 != null)
						{
							stack.Push(branch.Next2);
						}

						stack.Push(branch);
					}
				}
				else if (!test.Contains(node))
				{
					yield return node;
				}
			}
			while (stack.Count > 0);
		}

		private void DetachNodes(CourseTreeNode root, IEnumerable<CourseTreeNode> nodes)
		{
			// We require the next1 and next2 nodes before the node is removed, so we have to cache them first.

			var queue = FindAdjacentNodes(root, nodes).ToList();
			var next1 = queue.FirstOrDefault();
			var next2 = queue.Skip(1).FirstOrDefault();

			foreach (var node in queue)
			{
				DetachFromParent(node, null, null);
			}

			DetachFromParent(root, next1, next2);
		}

		private void AttachNodes(CourseTreeNode root, CourseTreeNode child)
		{
			// The chain starting at root takes child's place. Child then hangs off the chain's
			// last Next1 node, whose Next2 is cleared. The tail is found before any link changes.
			var parent = child.Parent;

			// Get the last successor since we will attach the child after its end.

			CourseTreeNode next1;

			for (next1 = root; next1.Next1 != null; next1 = next1.Next1) { }

			if (parent == null)
			{
				DetachTree(child);
				AttachTree(root);
			}
			else if (parent.Next1 == child)
			{
				parent.Next1 = root;
			}
			else if (parent.Next2 == child)
			{
				parent.Next2 = root;
			}

			next1.Next1 = child;
			next1.Next2 = null;
		}

		private Task RemoveNodes(IEnumerable<CourseTreeNode> nodes, bool copy)
		{
			return Execute(async () =>
			{
				if (copy)
				{
					var newNodes = await DuplicateNodes(nodes);
					SelectMultiple(newNodes.SelectMany(x => x));
					
					foreach (var root in newNodes)
					{
						AttachTree(root);
					}
				}
				else
				{
					// Each selected chain is cut from its surroundings and added as its own tree.
					foreach (var root in CourseTree.FindRoots(nodes))
					{
						DetachNodes(root, nodes);
						AttachTree(root);
					}

					SelectMultiple(nodes);
				}

				await SaveChangedPositions();
			});
		}

		private Task AppendNodes(IEnumerable<CourseTreeNode> nodes, CourseTreeNode target, bool copy)
		{
			return Execute(async () =>
			{
				if (copy)
				{
					var newNodes = await DuplicateNodes(nodes);
					// The first copied chain becomes the target's Next1, and passing that node to
					// SelectMultiple selects the nodes it enumerates.
					target.Next1 = newNodes.First();
					SelectMultiple(newNodes.First());
				}
				else
				{
					// The selection is cut out with its surrounding links repaired, and its common
					// root is then hung under the target.
					var root = CourseTree.GetCommonRoot(nodes);
					DetachNodes(root, nodes);
					target.Next1 = root;
					SelectMultiple(nodes);
				}

				await SaveChangedPositions();
			});
		}

		private Task PrependNodes(IEnumerable<CourseTreeNode> nodes, CourseTreeNode target, bool copy)
		{
			return Execute(async () =>
			{
				if (copy)
				{
					var newNodes = await DuplicateNodes(nodes);
					var root = newNodes.First();
					SelectMultiple(root);
					AttachNodes(root, target);
				}
				else
				{
					var root = CourseTree.GetCommonRoot(nodes);
					DetachNodes(root, nodes);
					AttachNodes(root, target);
					SelectMultiple(nodes);
				}

				await SaveChangedPositions();
			});
		}

		private Task CreateTransition(IEnumerable<CourseTreeNode> nodes, CourseTreeNode target, bool copy)
		{
			return Execute(async () =>
			{
				if (copy)
				{
					var newNodes = await DuplicateNodes(nodes);
					target.Next2 = newNodes.First();
					SelectMultiple(newNodes.First());
				}
				else
				{
					var root = CourseTree.GetCommonRoot(nodes);
					DetachNodes(root, nodes);
					target.Next2 = root;
					SelectMultiple(nodes);
				}

				await SaveChangedPositions();
			});
		}

		private Task AppendAsDuplicate(IEnumerable<CourseTreeNode> nodes, CourseTreeNode target)
		{
			return Execute(async () =>
			{
				var root = CourseTree.GetCommonRoot(nodes);
				// The root's index is already in _nodeIndex, so the new node is a duplicate
				// reference to the same record rather than a copy of its data.
				var node = await CreateTreeNode(root.PositionIndex);
				target.Next1 = node;
				Select(node, true);
				await SaveChangedPositions();
			});
		}

		private Task CreateTransitionAsDuplicate(IEnumerable<CourseTreeNode> nodes, CourseTreeNode target)
		{
			return Execute(async () =>
			{
				var root = CourseTree.GetCommonRoot(nodes);
				var node = await CreateTreeNode(root.PositionIndex);
				target.Next2 = node;
				Select(node, true);
				await SaveChangedPositions();
			});
		}

		/// <summary>
		/// Puts next1/next2 in node's place. For a root, the tree is removed and the replacements
		/// become trees. For a Next1 with no replacement, the parent's Next2 moves up, because
		/// Next2 may not exist without Next1. For a Next2, only next1 is used.
		/// </summary>
		private void DetachFromParent(CourseTreeNode node, CourseTreeNode next1, CourseTreeNode next2)
		{
			var parent = node.Parent;

			if (parent == null)
			{
				DetachTree(node);

				if (next1 != null)
				{
					AttachTree(next1);
				}

				if (next2 != null)
				{
					AttachTree(next2);
				}
			}
			else if (parent.Next1 == node)
			{
				if (next1 == null)
				{
					var queue = parent.Next2;
					parent.Next2 = null;
					parent.Next1 = queue;
					return;
				}

				parent.Next1 = next1;

				if (parent.Next2 == null)
				{
					parent.Next2 = next2;
				}
			}
			else if (parent.Next2 == node)
			{
				parent.Next2 = next1;
			}
		}

		/// <summary>
		/// Works like DetachFromParent with the node's own successors as replacements. A duplicate
		/// keeps its links. Editing ends because the edited node may be the one removed.
		/// </summary>
		private void DetachNode(CourseTreeNode node)
		{
			var parent = node.Parent;
			var next1 = node.Next1;
			var next2 = node.Next2;

			if (!node.IsDuplicate)
			{
				node.Next1 = null;
				node.Next2 = null;
			}

			if (parent == null)
			{
				DetachTree(node);

				if (next1 != null)
				{
					AttachTree(next1);
				}

				if (next2 != null)
				{
					AttachTree(next2);
				}
			}
			else if (parent.Next1 == node)
			{
				if (next1 == null)
				{
					var queue = parent.Next2;
					parent.Next2 = null;
					parent.Next1 = queue;
				}
				else
				{
					parent.Next1 = next1;

					if (parent.Next2 == null)
					{
						parent.Next2 = next2;
					}
				}
			}
			else if (parent.Next2 == node)
			{
				parent.Next2 = next1;
			}

			EditedPosition = null;
		}

		private void AttachNodeAsParent(CourseTreeNode node, CourseTreeNode child)
		{
			var parent = child.Parent;

			if (parent == null)
			{
				DetachTree(child);
				AttachTree(node);
			}
			else if (parent.Next1 == child)
			{
				parent.Next1 = node;
			}
			else if (parent.Next2 == child)
			{
				parent.Next2 = node;
			}

			// Child becomes node's only successor, so any previous Next2 of node is dropped.
			node.Next1 = child;
			node.Next2 = null;
		}

		/// <summary>
		/// Returns null when root heads no tree.
		/// </summary>
		private CourseTree DetachTree(CourseTreeNode root)
		{
			var tree = Trees.FirstOrDefault(x => x.Root == root);

			if (tree != null)
			{
				Trees.Remove(tree);
			}

			return tree;
		}

		private CourseTree AttachTree(CourseTreeNode root)
		{
			if (root == null)
			{
				throw new ArgumentNullException(nameof(root));
			}

			var tree = Trees.FirstOrDefault(x => x.Root == root);

			// Throws if root already heads a tree, so a node is never the root of two trees.
			if (tree != null)
			{
				throw new InvalidOperationException();
			}

			tree = new CourseTree(root);
			Trees.Add(tree);
			return tree;
		}

		private void StartProgramWithPosition(CourseTreeNode node)
		{
			if (node != null)
			{
				// StartProgramCommand passes null, which keeps the approach position already set
				// on the model.
				Model.ApproachPosition.Value = node.PositionIndex;
			}

			Model.OperationMode.Value = 16;
			Model.ConfigWord224.Values[6] = true;
			StartProgram();
		}

		private void ApproachPosition(CourseTreeNode node)
		{
			if (node != null)
			{
				Model.ApproachPosition.Value = node.PositionIndex;
			}

			Model.OperationMode.Value = 16;
			// Same as StartProgramWithPosition except that entry 6 of ConfigWord224 is set to
			// false instead of true.
			Model.ConfigWord224.Values[6] = false;
			StartProgram();
		}

		private void SetAsStartPosition(CourseTreeNode node)
		{
			Model.StartPosition.Value = node.PositionIndex;
			// The node is written after the model value changes, so it is stored with the updated
			// start setting.
			SetPositionData(node);
		}

		private void SetAsHomePosition(CourseTreeNode node)
		{
			Model.HomePosition.Value = node.PositionIndex;
			SetPositionData(node);
		}

		private void SetPositionMode(CourseTreeNode node, PositionMode mode)
		{
			node.Model.Mode = mode;
			SetPositionData(node);
		}

		private void SetSignalModeStart(CourseTreeNode node, SignalMode mode)
		{
			node.Model.SignalModeStart = mode;
			SetPositionData(node);
		}

		private void SetSignalModeNext(CourseTreeNode node, SignalMode mode)
		{
			node.Model.SignalModeNext = mode;
			SetPositionData(node);
		}

		private void SetSignalModeStop(CourseTreeNode node, SignalMode mode)
		{
			node.Model.SignalModeStop = mode;
			SetPositionData(node);
		}

		private void ToggleProgram(int positionIndex)
		{
			// Stops when moving to a waypoint; otherwise starts at the given index.
			if (Model.IsMovingToWaypoint.Value)
			{
				_service.SendMovementCommand(MovementMode.NormalStop, 0, 0, 0, true);
			}
			else
			{
				_service.SendMovementCommand(MovementMode.MoveToWaypoint, positionIndex, 0, 0, false);
			}
		}

		private void StartProgram()
		{
			_service.SendMovementCommand(MovementMode.MoveToWaypoint, Model.ApproachPosition.Value, 0, 0, false);
		}

		private void EndProgram()
		{
			_service.SendMovementCommand(MovementMode.NormalStop, 0, 0, 0, true);
		}

		private async void PositionChanged(EvsaLin.PositionInfo info)
		{
			try
			{
				await _cacheSemaphore.WaitAsync();
				_updatingPositionCache = true;

				// An invalid index removes its record. The return still runs finally, so the flag
				// and the lock are reset.
				if (info.IsInvalid)
				{
					_positionCache.Remove(info.Index);
					return;
				}

				if (_positionCache.TryGetValue(info.Index, out PositionData position))
				{
					// An existing record is updated in place, so nodes holding that object see the
					// new values.
					_service.MapPositionInfo(info, position);
					return;
				}

				position = new PositionData(info.Index);
				_service.MapPositionInfo(info, position);
				_positionCache.Add(info.Index, position);
			}
			finally
			{
				_updatingPositionCache = false;
				_cacheSemaphore.Release();
			}
		}

		private async Task<PositionData> GetPositionData(int index)
		{
			try
			{
				await _cacheSemaphore.WaitAsync();

				if (_positionCache.TryGetValue(index, out PositionData value))
				{
					return value;
				}

				// A miss is fetched from the service while the lock is held, so concurrent callers
				// do not fetch the same index twice.
				value = await _service.GetPositionData(index);
				_positionCache.Add(index, value);
				return value;
			}
			finally
			{
				_cacheSemaphore.Release();
			}
		}

		private void RefreshPositionLimits()
		{
			// Relative modes get a symmetric range as wide as the travel. Example: limits -50..450
			// give a span of 500, so -500..500.
			if (EditedPosition?.Model?.Mode == PositionMode.RelativeToLastPosition || 
				EditedPosition?.Model?.Mode == PositionMode.RelativeToTrigger)
			{
				MaximumPosition = Math.Abs(Model.MaximumPosition.Value - Model.MinimumPosition.Value);
				MinimumPosition = -MaximumPosition;
			}
			else
			{
				MaximumPosition = Model.MaximumPosition.Value;
				MinimumPosition = Model.MinimumPosition.Value;
			}
		}

		private void OnPositionPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The property name is taken from EditedPosition only to build the expression; the
			// node that raised the event is reindexed.
			if (e.PropertyEquals(() => EditedPosition.PositionIndex))
			{
				SetPositionIndex(sender as CourseTreeNode);
			}
		}

		private void OnEditedPositionModelChanged(object sender, PropertyChangedEventArgs e)
		{
			// Changes made by cache updates or by the DesiredPosition sync are not edits and are
			// not written back.
			if (_updatingPositionCache || _updatingDesiredPosition)
			{
				return;
			}

			if (EditedPosition is MultiEditTreeNode multiNode)
			{
				SetPositionData(multiNode);
				return;
			}

			// In teach mode the write happens when teach mode is switched off, via
			// OnPropertyChanged.
			if (!TeachPosition)
			{
				SetPositionData(EditedPosition);
			}

			if (e.PropertyEquals(() => EditedPosition.Model.Position))
			{
				RefreshDesiredPosition();
			}

			if (e.PropertyEquals(() => EditedPosition.Model.Mode))
			{
				RefreshPositionLimits();

				// Teaching takes absolute positions, so teach mode ends when the mode becomes
				// relative.
				if (EditedPosition.Model.Mode != PositionMode.Absolute)
				{
					TeachPosition = false;
				}
			}
		}

		private void OnPositionModelChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_updatingPositionCache)
			{
				return;
			}

			// The edited node is written by OnEditedPositionModelChanged, so it is skipped here to
			// avoid a double write.
			if (sender != EditedPosition)
			{
				SetPositionData(sender as CourseTreeNode);
			}
		}

		private async Task DesiredPositionChanged()
		{
			// Applied only while a node is being edited and the change did not come from
			// RefreshDesiredPosition.
			if (!_updatingDesiredPosition && (EditedPosition?.IsEditing ?? false))
			{
				try
				{
					_updatingDesiredPosition = true;
					EditedPosition.Model.Position = DesiredPosition.Value;
					await SetPositionData(EditedPosition);
				}
				finally
				{
					_updatingDesiredPosition = false;
				}
			}
		}

		private void CurrentPositionChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyEquals(() => Model.CurrentPosition.Value))
			{
				ApplyCurrentPosition();
			}
		}

		private void EndSwitchPositionChanged(object sender, PropertyChangedEventArgs e)
		{
			// Limits are recomputed when the minimum end switch value changes.
			if (e.PropertyEquals(() => Model.MinimumPosition.Value))
			{
				RefreshPositionLimits();
			}
		}

		private void PositionCachePercentageChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyEquals(() => Model.PositionCachePercentage.Value))
			{
				// Reaching 100 releases waiting builds. A drop after completion installs a new
				// source, so the next InitializeTrees waits again, for example during a reload
				// from 100 back to 0.
				if (Model.PositionCachePercentage.Value == 100)
				{
					_cacheCompletion.TrySetResult(true);
				}
				else if (_cacheCompletion?.Task.IsCompleted ?? false)
				{
					_cacheCompletion = new TaskCompletionSource<bool>();
				}
			}
		}
		
		private async Task Execute(Func<Task> action)
		{
			try
			{
				await _refreshSemaphore.WaitAsync();
				Mouse.OverrideCursor = Cursors.Wait;
				// The snapshot is taken after the lock is acquired and before the action runs, so
				// it holds the state just before this edit.
				AddUndo();
				await action.Invoke();
			}
			finally
			{
				// Runs in finally, so an exception in the action still clears the cursor and
				// releases the lock.
				Mouse.OverrideCursor = null;
				_refreshSemaphore.Release();
			}
		}
	}
}
