/*
 * Fills one leaderboard row: the rank with a 位 suffix (3 becomes "3位"), the name, the score, and
 * one image per card layer from CardGenerator.GetSprites.
 */
using UnityEngine;
using UnityEngine.UI;


namespace SOLLAZO.Controllers.Game {
public class RankingUser : MonoBehaviour
{
  [SerializeField]
  private Text rank;
  [SerializeField]
  private Text name;
  [SerializeField]
  private Text score;
  
  [SerializeField]
  private Image[] layers;

  public void Setup(int rank, string name, int score, CardStats stats)
  {
    this.rank.text = $"{rank}位";
    this.name.text = name;
    this.score.text = $"{score}";
    
    var sprites = CardGenerator.GetSprites(stats);
    
    for(var i=0; i<sprites.Count; i++)
      SetSprite(i, sprites[i]);
  }
  
  public void SetSprite(int layer, Sprite sprite)
  {
    // A null sprite makes the layer fully transparent instead of showing a plain white Image.
    if(sprite == null)
    {
      layers[layer].color = Color.clear;
    }
    layers[layer].sprite = sprite;
  }
}
}
