/*
 * Applies a colour adjustment as a full-screen image effect. On enable it builds a material from
 * the assigned shader, and it turns itself off when there is no shader or when the platform or the
 * shader cannot run it. On each rendered frame it copies the eight slider values into the shader's
 * properties and blits the camera image through the material. The static isSupported flag is
 * shared by every instance, so one failed check marks the effect unsupported for all of them.
 */
using UnityEngine;

public class Adjument : MonoBehaviour
{
    public static bool isSupported = true;

    public Shader effectShader;
    [HideInInspector]
    public Material material;

    [Range(0.0f, 2.0f)]
    public float brightness = 1.0f;
    [Range(0.0f, 2.0f)]
    public float contrast = 1.0f;
    [Range(-1.0f, 1.0f)]
    public float gamma = 0.0f;
    [Range(0.0f, 1.0f)]
    public float midLevel = 0.5f;
    [Range(0.0f, 2.0f)]
    public float highLight = 1.0f;
    [Range(0.0f, 2.0f)]
    public float lowLight = 1.0f;
    public bool invert = false;
    [Range(0.0f, 2.0f)]
    public float saturation = 1.0f;

    private void Reset()
    {
        // Running the enable checks on Reset validates the shader as soon as the component is
        // added or reset in the editor.
        OnEnable();
    }

    private void OnEnable()
    {
        // Material is made only when a shader is assigned; without one the check below disables
        // the component.
        if (material == null && effectShader != null)
        {
            material = new Material(effectShader);
        }

        if (effectShader == null)
        {
            this.enabled = false;
            return;
        }

        if (!SystemInfo.supportsImageEffects)
        {
            // Platform and shader failures clear the shared flag, but a missing shader only
            // disables this component.
            isSupported = false;
            this.enabled = false;
            return;
        }

        if (!material.shader.isSupported)
        {
            isSupported = false;
            this.enabled = false;
            return;
        }
    }

    // The material made at run time goes with the component.
    private void OnDestroy()
    {
        if (material != null)
            Destroy(material);
    }

    private void OnRenderImage(RenderTexture src, RenderTexture des)
    {
        if (material != null)
        {
            material.SetFloat("_brightness", brightness);
            material.SetFloat("_contrast", contrast);
            material.SetFloat("_gamma", gamma);
            material.SetFloat("_midLevel", midLevel);
            material.SetFloat("_highLight", highLight);
            material.SetFloat("_lowLight", lowLight);
            // The shader takes the toggle as an integer, 1 for on and 0 for off.
            material.SetInt("_invert", invert ? 1 : 0);
            material.SetFloat("_saturation", saturation);

            Graphics.Blit(src, des, material);
        }
        else
        {
            // Without a material the frame is copied unchanged, so the camera output still reaches
            // its target.
            Graphics.Blit(src, des);
        }
    }
}
