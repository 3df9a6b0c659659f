/*
 * Property attribute holding one flag, onlyLaneSplines, which its constructor sets once and which
 * defaults to false.
 */
using UnityEngine;

public class TrackLayerSplinePopup : PropertyAttribute
{
    public bool onlyLaneSplines { get; private set; }

    public TrackLayerSplinePopup(bool onlyLaneSplines = false)
    {
        this.onlyLaneSplines = onlyLaneSplines;
    }
}
