/*
 * Keeps the frontend minimum and maximum of double-valued objects in line with the range
 * definitions, and recomputes dependent ranges when a device object changes. The constructor
 * registers the definitions, builds the dependency index, then subscribes to RegisterChanged.
 * Initialize must be called to apply every range once, because the constructor applies none.
 */
using item.EvsaLin;
using item.FenriVo.Interop.DataWrapper;

namespace item.FenriVo.Interop.DataDefinition;

public partial class ObjectDescriber
{
    private readonly ServiceInterface _serviceInterface;

    /// <summary>
    /// Keyed by target object, holding one definition per target.
    /// </summary>
    private readonly Dictionary<ComObjectType, RangeDefinition> _definitions = new();
    /// <summary>
    /// Maps a dependency object to the definitions whose bounds read it. For example,
    /// pulse-per-round maps to the four jerk and deceleration definitions.
    /// </summary>
    private readonly Dictionary<ComObjectType, List<RangeDefinition>> _index = new();
    private readonly IControllerCore _objectService;

    /// <summary>
    /// Holds the targets whose definition is being applied right now. This lets ObjectChanged skip
    /// a target already being applied further up the call stack if applying bounds raises another
    /// change event synchronously.
    /// </summary>
    private ISet<ComObjectType> _refreshingObjects = new HashSet<ComObjectType>();

    public ObjectDescriber(ServiceInterface serviceInterface, IControllerCore objectService)
    {
        _serviceInterface = serviceInterface;
        _objectService = objectService;

        AddDefinitions();
        // Must run after AddDefinitions, since it reads the dependencies the definitions carry.
        BuildIndex();
        _objectService.RegisterChanged += ObjectChanged;
    }

    public void Initialize()
    {
        foreach (var definition in _definitions.Values)
            ApplyDefinition(definition);
    }

    private void BuildIndex()
    {
        foreach (var definition in _definitions.Values)
            foreach (var dependency in definition.Dependencies)
            {
                if (!_index.TryGetValue(dependency, out var dependentObjects))
                {
                    dependentObjects = new List<RangeDefinition>();
                    _index.Add(dependency, dependentObjects);
                }
                dependentObjects.Add(definition);
            }
    }

    private void ApplyDefinition(RangeDefinition definition)
    {
        var target = _serviceInterface.GetDoubleWrapper(definition.TargetId);

        // A target with no double wrapper is skipped without error.
        if (target != null)
        {
            if (definition.MinimumCalculation != null)
                target.SetFrontendMinimum(definition.MinimumCalculation.Invoke());

            if (definition.MaximumCalculation != null)
                target.SetFrontendMaximum(definition.MaximumCalculation.Invoke());
        }
    }

    private void ObjectChanged(IControllerCore sender, ComObjectValue comObject)
    {
        if (_index.TryGetValue(comObject.ID, out var toRefresh))
            foreach (var definition in toRefresh)
            {
                if (!_refreshingObjects.Contains(definition.TargetId))
                {
                    try
                    {
                        _refreshingObjects.Add(definition.TargetId);

                        ApplyDefinition(definition);
                    }
                    finally
                    {
                        // Removing the target in finally means an exception from a bound
                        // calculation cannot leave that target blocked for later changes.
                        _refreshingObjects.Remove(definition.TargetId);
                    }
                }
            }
    }

    private RangeDefinition AddRangeDefinition(ComObjectType targetId)
    {
        var result = new RangeDefinition { TargetId = targetId };

        _definitions.Add(targetId, result);

        return result;
    }

    private double GetValue(ComObjectType objectId)
    {
        return _objectService.GetComObjectValue<double>(objectId);
    }
}
