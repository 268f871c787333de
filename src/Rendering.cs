/*
 * Pushes global shader parameters and fog color every frame, in the editor too. Colors are eased:
 * each public color is a target, and its underscored copy moves toward it by Time.deltaTime per
 * frame before being sent out. At 60 fps that closes about 1.7% of the gap per frame, or about 63%
 * per second. ResetRenderingColor and ResetCarColor set the target and the copy together, so the
 * change appears at once. Floats are sent as is.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Rendering : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy.
    /// </summary>
    public static Rendering current;

    public Color fogColor = Color.blue;
    public float yFogStart = 0;
    public float yFogHeight = 50.0f;
    public float yFogExp = 1;

    public float worldLumScrollingSpeed = 3;
    public float worldLumSizeX = 1;
    public float worldLumSizeY = 1;

    public float billboardLumScrollingSpeed = 3;
    public float billboardLumSizeX = 1;

    public float blockEdgeWidth = 1;
    public float blockEdgeSmooth = 1;

    public Color lumColor1 = Color.cyan;
    public Color lumColor2 = Color.green;
    public Color trackColor = Color.blue;
    public Color carColor = Color.grey;
    public Color roofColor = Color.white;

    public Camera mainCamera;

    /// <summary>
    /// Displayed colors, eased toward their public targets; these are what reach the shaders.
    /// </summary>
    private Color _fogColor;

    private Color _lumColor1;
    private Color _lumColor2;
    private Color _trackColor;
    private Color _carColor;
    private Color _roofColor;

    void Awake()
    {
        current = this;

        // Starts the displayed colors at their targets so no fade plays on load.
        _fogColor = fogColor;

        _lumColor1 = lumColor1;
        _lumColor2 = lumColor2;
        _trackColor = trackColor;
        _carColor = carColor;
        _roofColor = roofColor;
    }

    void Update()
    {
        _fogColor = Color.Lerp(_fogColor, fogColor, Time.deltaTime);
        
        _lumColor1 = Color.Lerp(_lumColor1, lumColor1, Time.deltaTime);
        _lumColor2 = Color.Lerp(_lumColor2, lumColor2, Time.deltaTime);
        _trackColor = Color.Lerp(_trackColor, trackColor, Time.deltaTime);
        _carColor = Color.Lerp(_carColor, carColor, Time.deltaTime);
        _roofColor = Color.Lerp(_roofColor, roofColor, Time.deltaTime);
                
        Shader.SetGlobalFloat ("_YFogStart", yFogStart);
		Shader.SetGlobalFloat ("_YFogExp", yFogExp);
		Shader.SetGlobalFloat ("_YFogHeight", yFogHeight);

        Shader.SetGlobalFloat("_WorldLumScrollingSpeed", worldLumScrollingSpeed);
        Shader.SetGlobalFloat("_WorldLumSizeX", worldLumSizeX);
        Shader.SetGlobalFloat("_WorldLumSizeY", worldLumSizeY);

        Shader.SetGlobalColor("_LumColor1", _lumColor1);
        Shader.SetGlobalColor("_LumColor2", _lumColor2);

        Shader.SetGlobalFloat("_EdgeWidth", blockEdgeWidth);
        Shader.SetGlobalFloat("_EdgeSmooth", blockEdgeSmooth);

        Shader.SetGlobalFloat("_BillboardLumSizeX", billboardLumSizeX);
        Shader.SetGlobalFloat("_BillboardLumScrollingSpeed", billboardLumScrollingSpeed);

        Shader.SetGlobalColor("_TrackColor", _trackColor);
        Shader.SetGlobalColor("_CarColor", _carColor);
        Shader.SetGlobalColor("_RoofColor", _roofColor);

        RenderSettings.fogColor = _fogColor;
        // mainCamera must be assigned; the camera background takes the fog color.
        mainCamera.backgroundColor = _fogColor;
    }

    void OnDestroy()
    {
        current = null;
    }

    public void ResetRenderingColor(Color f, Color l1, Color l2, Color t, Color c, Color r)
    {
        // Setting both fields skips the fade.
        _fogColor = fogColor = f;

        _lumColor1 = lumColor1 = l1;
        _lumColor2 = lumColor2 = l2;
        _trackColor = trackColor = t;
        _carColor = carColor = c;
        _roofColor = roofColor = r;
    }

    public void ResetCarColor(Color c)
    {
        // Changes the car color at once and leaves the others fading.
        _carColor = carColor = c;
    }
}
