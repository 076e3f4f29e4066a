/*
 * Holds one board tile's state, which GridManager reads and sets: its Index, grid cell, Power
 * level and the per-move Removed and UpgradedThisTurn flags, along with its layer sprites, number
 * sprite and particle effect.
 */
using UnityEngine;


namespace SOLLAZO.Controllers.Game {
public sealed class Tile : MonoBehaviour {
    [SerializeField] SpriteRenderer numberRenderer;
    [SerializeField] ParticleSystem effect;
    [SerializeField] SpriteRenderer[] layers;

    [SerializeField] Sprite[] numberSprites;

    public int Index { get; set; }

    public int Row { get; set; }

    public int Col { get; set; }

    public int Power { get; set; }

    public bool UpgradedThisTurn { get; set; }

    public bool Removed { get; set; }

    // hitIndexは衝突したObject index
    public int HitIndex { get; set; }

    public void Initialize(int index, int row, int col) {
        Index = index;
        Assign(row, col);
        // Every tile starts at Power 1, and each merge raises it by one.
        Power = 1;
        UpgradedThisTurn = false;
        Removed = false;
    }

    public void Assign(int row, int col) {
        Row = row;
        Col = col;
    }

    public void SetSprite(int layer, Sprite sprite)
    {
        layers[layer].sprite = sprite;
    }

    public void SetNumber(int power)
    {
        // Power indexes the sprite array directly, so the array needs an entry for every Power up
        // to 17, the highest GridManager allows.
        numberRenderer.sprite = numberSprites[power];
    }


    public void PlayEffect()
    {
        effect.Play();
    }
}
}
