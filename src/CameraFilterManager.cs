/*
 * Adds one image-filter component to the main camera by name, choosing among AllFilters the entry
 * whose performance level best fits PerformanceDetector's level. AttachFilter first removes the
 * filter it added before, then resolves the entry's component type from its string name and sets
 * filter-specific parameters. AvailableFilterList holds the known component names and parameter
 * kinds. FindFilter reports whether a name has any entry the device level allows. The class also
 * runs in edit mode.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class CameraFilterManager : SingletonMonoBehaviour<CameraFilterManager>
{
    [System.Serializable]
    public class FilterType
    {
        /// <summary>
        /// AttachFilter and FindFilter look entries up by this key; several entries may share it at
        /// different performance levels.
        /// </summary>
        public string FilterName;
        public FilterDefinitions filterType;
        public Color filterColor;
        public PerformanceDetector.PerformanceLevel performance;
    }

    public List<FilterType> AllFilters;

    /// <summary>
    /// Not serialized, so it always comes from this initializer rather than from saved scene data.
    /// </summary>
    [System.NonSerialized]
    public FilterDefinitions[] AvailableFilterList =
    {
	    new FilterDefinitions(){ FilterComponent = "No Filter", ParameterType = FilterDefinitions.EParameterType.None },
		new FilterDefinitions(){ FilterComponent = "CameraFilterPack_Color_RGB", ParameterType = FilterDefinitions.EParameterType.Color },
		new FilterDefinitions(){ FilterComponent = "CameraFilterPack_Color_Sepia", ParameterType = FilterDefinitions.EParameterType.None },
		new FilterDefinitions(){ FilterComponent = "CameraFilterPack_TV_ARCADE_2", ParameterType = FilterDefinitions.EParameterType.None },
		new FilterDefinitions(){ FilterComponent = "CameraFilterPack_TV_Old_Movie", ParameterType = FilterDefinitions.EParameterType.None },
		new FilterDefinitions(){ FilterComponent = "CameraFilterPack_Oculus_NightVision3", ParameterType = FilterDefinitions.EParameterType.None },
		new FilterDefinitions(){ FilterComponent = "CameraFilterPack_Pixelisation_OilPaintHQ", ParameterType = FilterDefinitions.EParameterType.None },
		new FilterDefinitions(){ FilterComponent = "CameraFilterPack_FX_Hexagon_Black", ParameterType = FilterDefinitions.EParameterType.None },
		new FilterDefinitions(){ FilterComponent = "CameraFilterPack_Color_GrayScale", ParameterType = FilterDefinitions.EParameterType.None },
		new FilterDefinitions(){ FilterComponent = "CameraFilterPack_Drawing_CellShading", ParameterType = FilterDefinitions.EParameterType.None }
    };


    Component _ActiveFilter;

    public void AttachFilter(string name)
    {
        RemoveExistingFilter();

        if (name == null)
            return;

        FilterType lFilter = null;
        // Among entries with this name, keeps the highest performance level that is not above the
        // device's; entries at levels 0 and 2 with the device at 1 pick the level-0 entry.
        for (int i = 0; i < AllFilters.Count; i++)
        {
            if (AllFilters[i].FilterName == name && AllFilters[i].performance <= SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel)
            {
                if(lFilter == null || lFilter.performance < AllFilters[i].performance)
                {
                    lFilter = AllFilters[i];
                }
            }
        }
        //No Filter!
        if(lFilter != null)
        {
            // The "No Filter" entry leaves the camera with no filter, since the old one was
            // already removed.
            if (lFilter.filterType.FilterComponent == "No Filter")
                return;

            // The component name is resolved with Type.GetType, so the class must be findable from
            // that string alone.
            _ActiveFilter = CameraController.Instance.mainCamera.gameObject.AddComponent(System.Type.GetType(lFilter.filterType.FilterComponent));

            SetupFilterParams(lFilter, _ActiveFilter);
        }
    }

    public bool FindFilter(string name)
    {
        FilterType lFilter = null;
        for (int i = 0; i < AllFilters.Count; i++)
        {
            // lFilter is never assigned here, so the first entry with this name and an allowed
            // level returns true.
            if (AllFilters[i].FilterName == name && AllFilters[i].performance <= SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel)
            {
                if (lFilter == null || lFilter.performance < AllFilters[i].performance)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private void SetupFilterParams(FilterType pFilterType, Component pComponent)
    {
        if (pFilterType.filterType.FilterComponent == "CameraFilterPack_Color_RGB")
        {
            CameraFilterPack_Color_RGB colorRGB = (CameraFilterPack_Color_RGB)pComponent;

            colorRGB.ColorRGB = pFilterType.filterColor;
            CameraFilterPack_Color_RGB.ChangeColorRGB = pFilterType.filterColor;
        }
    }

    public void RemoveExistingFilter()
    {
        // Clearing the reference lets a later call skip destruction when nothing is attached.
        if (_ActiveFilter != null)
        {
            Destroy(_ActiveFilter);
            _ActiveFilter = null;
        }
    }

    [System.Serializable]
    public class FilterDefinitions
    {
        public string FilterComponent;

        public enum EParameterType
        {
            None,
            Color,
        }

        public EParameterType ParameterType;
    }    
}
