// Stand-ins for the Camera Filter Pack camera effects that CameraFilterManager adds by type name
// (System.Type.GetType). Rendering is not simulated: each is a plain component with nothing to set.
using UnityEngine;

public class CameraFilterPack_Color_Sepia : MonoBehaviour
{
}

public class CameraFilterPack_TV_ARCADE_2 : MonoBehaviour
{
}

public class CameraFilterPack_TV_Old_Movie : MonoBehaviour
{
}

public class CameraFilterPack_Oculus_NightVision3 : MonoBehaviour
{
}

public class CameraFilterPack_Pixelisation_OilPaintHQ : MonoBehaviour
{
}

public class CameraFilterPack_FX_Hexagon_Black : MonoBehaviour
{
}

public class CameraFilterPack_Color_GrayScale : MonoBehaviour
{
}

public class CameraFilterPack_Drawing_CellShading : MonoBehaviour
{
}
