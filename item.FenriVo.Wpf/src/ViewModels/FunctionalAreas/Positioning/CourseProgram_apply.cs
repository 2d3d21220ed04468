using item.FenriVo.Models.Positioning;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace item.FenriVo.Wpf.ViewModels.FunctionalAreas.Positioning
{
	public partial class CourseProgram
	{
		/// <summary>
		/// Writes the positions an edit changed: every cached position that is new or differs from
		/// the undo snapshot taken before the edit (Execute). Without a snapshot all are written.
		/// </summary>
		private async Task SaveChangedPositions()
		{
			var before = _undoStack.Count > 0 ? _undoStack.Peek() : new Dictionary<int, PositionData>();
			List<PositionData> changed;

			await _cacheSemaphore.WaitAsync();
			try
			{
				changed = _positionCache.Select(x => x.Value)
					.Where(x => x != null && !(before.TryGetValue(x.Index, out PositionData old) && x.Equals(old)))
					.ToList();
			}
			finally
			{
				_cacheSemaphore.Release();
			}

			if (!_service.IsConnected && Options.IsGodModeActive)
			{
				return;
			}

			await Task.WhenAll(changed.Select(x => _service.SetPositionData(x)));
		}

		/// <summary>
		/// Brings the positions back to a snapshot (undo/redo): positions the snapshot lacks are
		/// deleted, the others written where they differ; then the trees are rebuilt.
		/// </summary>
		private async Task ApplyPositions(Dictionary<int, PositionData> positions)
		{
			List<int> removed;
			List<PositionData> changed;

			await _cacheSemaphore.WaitAsync();
			try
			{
				removed = _positionCache.Where(x => !positions.ContainsKey(x.Key)).Select(x => x.Key).ToList();
				changed = positions.Values
					.Where(x => x != null && !(_positionCache.TryGetValue(x.Index, out PositionData current) && x.Equals(current)))
					.Select(x => x.Clone())
					.ToList();

				removed.ForEach(x => _positionCache.Remove(x));
				foreach (var position in changed)
				{
					_positionCache.Remove(position.Index);
					_positionCache.Add(position.Index, position);
				}
			}
			finally
			{
				_cacheSemaphore.Release();
			}

			if (_service.IsConnected || !Options.IsGodModeActive)
			{
				await Task.WhenAll(removed.Select(x => _service.DeletePosition(x)));
				await Task.WhenAll(changed.Select(x => _service.SetPositionData(x)));
			}

			await RecreateTrees();
		}
	}
}
