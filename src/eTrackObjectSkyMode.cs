public enum eTrackObjectSkyMode
{
    Floor,
    SkyComplete,
    SkyPartial
}
