/*
 * Feeds the playing track's spectrum into the core sprite's material each frame. It sends 64 bands
 * from channel 0 followed by 64 from channel 1 in the shader array _Spectrums.
 */
using UnityEngine;

public class LytTunerCoreSpectrum : MonoBehaviour
{
    private static LytTunerCoreSpectrum instance;

    /// <summary>
    /// Each read fills 256 bins, and only the first 64 bins of each read are kept in effect.
    /// </summary>
    private float[] spectrum = new float[2 * 256];
    private float[] effect = new float[2 * 64];

    public static LytTunerCoreSpectrum Instance => instance;

    private int _SpectrumsId;
    private Material coreMaterial;

    void Start()
    {
        instance = this;
        // Removes itself unless both the spectrum and the core-effect customizations are on.
        if(!LytCustomizeManager.Instance.Customization.Spectrum || !LytCustomizeManager.Instance.Customization.CoreEffect)
        {
            Destroy(this);
            return;
        }
        _SpectrumsId = Shader.PropertyToID("_Spectrums");
        var sr = GetComponent<SpriteRenderer>();
        coreMaterial = sr.material;
    }

    // Update is called once per frame
    void Update()
    {
        if (!LimTunerManager.Instance.IsInitialized)
        {
            return;
        }
        if (LimTunerManager.Instance.MediaPlayerManager.MusicPlayer.isPlaying)
        {
            LimTunerManager.Instance.MediaPlayerManager.MusicPlayer.GetSpectrumData(spectrum, 0, FFTWindow.Rectangular);
            for (int i = 0; i < 64; i++)
            {
                effect[i] = spectrum[i];
            }
            LimTunerManager.Instance.MediaPlayerManager.MusicPlayer.GetSpectrumData(spectrum, 1, FFTWindow.Rectangular);
            for (int i = 0; i < 64; i++)
            {
                effect[i + 64] = spectrum[i];
            }
            // Nothing is sent while the music is not playing, so the shader keeps the last values.
            coreMaterial.SetFloatArray(_SpectrumsId, effect);
        }
    }
}
