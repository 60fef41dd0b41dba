/*
 * Draws a scrolling bar graph into a texture shown by its RawImage. AddValue writes one column per
 * value into a byte buffer. Update rebuilds the texture whenever the RectTransform changes size,
 * then uploads the buffer once if any pixel changed.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class Graph : MonoBehaviour
{
  public void AddValue(double fraction)
  {
    // Before the first Resize, sizeX is 0 and values are dropped.
    if (this.sizeX == 0) return;
    if (fraction >= 1.0) fraction = 1;
    else if (fraction < 0) fraction = 0;
    //move index
    xIndex = (xIndex + 1) % sizeX;
    // The column after the newest one is painted grey, so it marks where the next column goes.
    int nextXIndex = (xIndex + 1) % sizeX;

    // On a 60 pixel tall graph, 0.25 gives (int)15, which fills rows 0 to 14 black.
    int height = (int)(fraction * sizeY);
    for (int y = 0; y < height; y++)
    {
      SetPixel(xIndex, y, 0, 0, 0); //black
      SetPixel(nextXIndex, y, 127, 127, 127);
    }
    for (int y = height; y < sizeY; y++)
    {
      SetPixel(xIndex, y, 255, 255, 255); //white
      SetPixel(nextXIndex, y, 127, 127, 127);
    }
  }

  public void Start()
  {
    rectTransform = this.transform as RectTransform;
  }

  private void Resize()
  {
    sizeX = Mathf.FloorToInt(rectTransform.rect.width);
    sizeY = Mathf.FloorToInt(rectTransform.rect.height);

    if (usedTexture != null) Destroy(usedTexture);
    usedTexture = new Texture2D(sizeX, sizeY, TextureFormat.RGB24, false, false);
    usedTexture.name = "Graph texture";
    usedTexture.filterMode = FilterMode.Point;
    usedPixels = usedTexture.GetRawTextureData();

    GetComponent<RawImage>().texture = usedTexture;
  }

  public void Update()
  {
    if (this.sizeX != Mathf.FloorToInt(rectTransform.rect.width) || this.sizeY != Mathf.FloorToInt(rectTransform.rect.height)) Resize();
    if (changed)
    {
      usedTexture.LoadRawTextureData(usedPixels);
      usedTexture.Apply(false, false);
      changed = false;
    }
  }

  void SetPixel(int x, int y, byte r, byte g, byte b)
  {
    // Three bytes per pixel in RGB24, with rows of sizeX pixels.
    int o = 3 * (y * sizeX + x);
    usedPixels[o++] = r;
    usedPixels[o++] = g;
    usedPixels[o] = b;
    changed = true;
  }

  private int sizeY;
  private bool changed = true;
  private RectTransform rectTransform;
  private byte[] usedPixels;
  private Texture2D usedTexture;
  private int sizeX;
  private int xIndex;
}
