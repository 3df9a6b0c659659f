/*
 * Reads the trigger object's own name to choose what to announce. A name ending in "Boss" raises
 * OnBossSelected; otherwise the final character becomes the theme index for OnThemeSelected.
 */
using UnityEngine;
using System;

/// <summary>
/// Actually implements the trigger for ThemeSelectState and ThemeTunnelPlaceholder tunnel entrance models.
/// </summary>
public class ThemeSelectTrigger : TrackTriggerBase
{
    #region Events
    /// <summary>
    /// The events are static, so every trigger instance reports to the same subscribers.
    /// </summary>
    public static event Action<int> OnThemeSelected;
    public static event Action OnBossSelected;
    #endregion

    public void OnTriggerEnter(Collider other)
    {
        if (name.EndsWith("Boss"))
        {
            if (OnBossSelected != null) OnBossSelected();
        }
        else
        {
            // Char arithmetic: a name ending in '3' gives 3, while '9' or a letter gives 9 or
            // more, so 0 is sent instead.
            var val = this.name[name.Length - 1] - '0';

            if (val < 9)
            {
                if (OnThemeSelected != null) OnThemeSelected(val);
            }
            else
            {
                if (OnThemeSelected != null) OnThemeSelected(0);
            }
        }
    }
}
