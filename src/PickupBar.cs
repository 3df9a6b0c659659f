using UnityEngine;

/// <summary>
/// Class to represent the pickup bar.
/// </summary>
public class PickupBar : MonoBehaviour
{
  /// <summary>
  /// Sprite for the progress bar
  /// </summary>
  [SerializeField]
  private UISprite progressBar;
  /// <summary>
  /// Backing variable for progress
  /// </summary>
  private float _progress = 0;
  /// <summary>
  /// Accessor to get and set the progress
  /// </summary>
  public float progress { get { return _progress; } set { _progress = value; progressBar.fillAmount = _progress; } }
  /// <summary>
  /// Sprite for the icon of the item you are collecting
  /// </summary>
  public UISprite icon;
  /// <summary>
  /// Label for quantity of powerup you are collecting
  /// </summary>
  public UILabel quantity;
  /// <summary>
  /// Tween used to position this bar
  /// </summary>
  public TweenPosition tweenPosition;
  /// <summary>
  /// Tween used to alpha this bar
  /// </summary>
  public TweenAlpha tweenAlpha;
}
