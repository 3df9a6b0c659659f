/*
 * Singleton component that exposes the TexturePresenter on its own GameObject, which
 * RequireComponent guarantees is there for Awake to fetch.
 */
using UnityEngine;

[RequireComponent(typeof(TexturePresenter))]
public class MiderelMaterialServices : SingletonMonoBehaviour<MiderelMaterialServices> {
    public TexturePresenter texturePresenter { get; private set; }

    public override void Awake()
    {
        base.Awake();

        texturePresenter = GetComponent<TexturePresenter>();
    }
}
