using ni.camera.effects;
using ni.serialization;
using UnityEngine;

/// <summary>
/// Fast blur of the whole camera picture (backdrop of popups opened with fog, see WindowManager.createBlurScreen):
/// the picture is scaled down 2^DownSampleNum times and blurred BlurIterations times with the spread BlurSpreadSize.
/// </summary>
public class RapidBlurEffect : BaseCameraEffect
{
    [Range(0, 6)]
    public int DownSampleNum = 2;

    [Range(0.0f, 20.0f)]
    public float BlurSpreadSize = 3.0f;

    [Range(0, 8)]
    public int BlurIterations = 3;

    public override void updateOnAwake()
    {
        shader = Shader.Find("VellaLio/Blur/RapidBlur");
    }

    public override void updateShader()
    {
        material.SetInt("_DownSampleNum", DownSampleNum);
        material.SetFloat("_DownSampleValue", BlurSpreadSize * (1.0f / (1 << DownSampleNum)));
        material.SetInt("_BlurIterations", BlurIterations);
    }

    public override void serialize(JsonSerializer dataSerializer)
    {
        base.serialize(dataSerializer);
        dataSerializer.add("_DownSampleNum", DownSampleNum);
        dataSerializer.add("_BlurSpreadSize", BlurSpreadSize);
        dataSerializer.add("_BlurIterations", BlurIterations);
    }

    protected override void _unSerializeImpl(JsonSerializer dataSerializer, bool atConstuct)
    {
        base._unSerializeImpl(dataSerializer, false);
        DownSampleNum = dataSerializer.getInt("_DownSampleNum", 2);
        BlurSpreadSize = dataSerializer.getFloat("_BlurSpreadSize", 3.0f);
        BlurIterations = dataSerializer.getInt("_BlurIterations", 3);
        if (atConstuct)
        {
            onCreated();
        }
    }
}
