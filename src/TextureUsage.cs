/*
 * Holds an inspector-edited list of textures and has no behavior of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextureUsage : MonoBehaviour {

  public List<Texture> textures = new List<Texture>();
}
