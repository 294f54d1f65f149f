/*
 * Blurs the camera image as a full-screen effect by running the assigned shader over it several
 * times with a growing sample step. OnEnable builds the material and disables the component when
 * image effects, the shader or shader support are missing. Platform or shader failure also clears
 * the static isSupported flag, which all instances share. OnRenderImage ping-pongs between two
 * temporary textures, so each pass reads the previous pass's output.
 */
using UnityEngine;

public class BlurEffect : MonoBehaviour
{
    public static bool isSupported = true;

    public Shader effectShader;
    private Material material = null;

    [Range(1, 20)]
    public int iteration = 3;
    [Range(0.0f, 5.0f)]
    public float radius = 0.01f;
    [Range(0.0f, 1.0f)]
    public float offset = 1.0f;

    private void Reset()
    {
        OnEnable();
    }

    private void OnEnable()
    {
        if (material == null && effectShader != null)
        {
            // Made only when a shader is assigned; the shader check below disables the component
            // without one.
            material = new Material(effectShader);
        }

        if (!SystemInfo.supportsImageEffects)
        {
            isSupported = false;
            this.enabled = false;
            return;
        }

        if (effectShader == null)
        {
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
        // A zero offset or radius, or no passes, means no blur, so the frame is copied straight
        // through.
        if (material == null || offset == 0 || radius == 0 || iteration <= 0)
        {
            Graphics.Blit(src, des);
            return;
        }

        RenderTexture rt1 = RenderTexture.GetTemporary(src.width, src.height, 0);
        RenderTexture rt2 = RenderTexture.GetTemporary(src.width, src.height, 0);

        Graphics.Blit(src, rt1);
        material.SetFloat("_Offset", offset);

        material.SetFloat("_Step", 0.0f);

        for (int i = 1; i < iteration + 1; i++)
        {
            // The step grows linearly and reaches radius / 100 on the last pass: radius 0.5 with 5
            // iterations gives 0.001, 0.002, 0.003, 0.004 and 0.005.
            material.SetFloat("_Step", (radius / 100.0f / iteration) * i);
            Graphics.Blit(rt1, rt2, material);
            Graphics.Blit(rt2, rt1);
        }

        Graphics.Blit(rt1, des);
        // Both temporaries go back to the pool every frame, because a GetTemporary without a
        // matching release stays allocated.
        RenderTexture.ReleaseTemporary(rt1);
        RenderTexture.ReleaseTemporary(rt2);
    }
}
