using UnityEngine;

/// <summary>
/// Shadow that copies guiDisplay's scale, position and texture tiling every frame, so it follows
/// the opening and closing transition and hides along with it.
/// </summary>
public class GUIShadow : MonoBehaviour {

    /// <summary>
    /// GUIDisplay GameObject which will be followed by this one.
    /// </summary>
    public GameObject guiDisplay;
    /// <summary>
    /// Private reference to Renderer component.
    /// </summary>
    protected Renderer myRenderer;
    /// <summary>
    /// Private reference to guiDisplay Material.
    /// </summary>
    protected Material guiMaterial;
    /// <summary>
    /// Private reference to Vector3 offsetPos.
    /// </summary>
    protected Vector3 offsetPos;

    /// <summary>
    /// At the beginning of the game, cache guiDisplay values.
    /// </summary>
	void Start () {
        this.myRenderer = this.GetComponent<Renderer>();
        this.guiMaterial = this.guiDisplay.GetComponent<Renderer>().material;
        // The starting local position is kept as a fixed offset from guiDisplay.
        offsetPos = this.transform.localPosition;
	}
	
    /// <summary>
    /// Each frame, update shadow bounds and position to be equal as guiDisplay values.
    /// </summary>
	void Update () {
	    if (this.guiDisplay.activeSelf)
        {
            this.myRenderer.enabled = true;
            this.transform.localScale = this.guiDisplay.transform.localScale;
            this.transform.localPosition = this.guiDisplay.transform.localPosition + offsetPos;
            // Renderer.material returns this renderer's own material instance, so the copied
            // tiling does not alter a shared material.
            this.myRenderer.material.mainTextureScale = this.guiMaterial.mainTextureScale;
            this.myRenderer.material.mainTextureOffset = this.guiMaterial.mainTextureOffset;
        } else
        {
            this.myRenderer.enabled = false;
        }
	}
}
