/*
 * Wraps a Unity ParticleSystem as a BaseObject. onCreated adds the system, caches its main module
 * and renderer, and routes the renderer through a RendererHolder that the entity's
 * RendererColorSettings also points at. setTexture and setTextureFromMA choose the texture, the UV
 * rectangle and the blend modes, and each ends with updateShader. play, stop and loop drive the
 * cached system directly, and serialization covers only the class name, the transform data and the
 * name.
 */
using Application;
using Gameplay;
using ni.animation;
using ni.camera;
using ni.events;
using ni.game.based;
using ni.game.briefings;
using ni.serialization;
using ni.utils.debug;
using ni.utils.material;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based 
{
public class ParticlesObject:BaseObject
{
    private			ParticleSystem				myParticleSystem;
    /// <summary>
    /// Unity's MainModule is a handle onto the system, so writes through this cached copy, as in
    /// the loop setter, change the live particle system.
    /// </summary>
    private			ParticleSystem.MainModule	myMainModule;
    private			ParticleSystemRenderer		myRenderer;
    
    protected override void onCreated()
    {
        myParticleSystem = addComponent<ParticleSystem>();
        myMainModule = myParticleSystem.main;
        myRenderer = myParticleSystem.GetComponent<ParticleSystemRenderer>();
        
        rendererHolder = new RendererHolder( myRenderer
                                            , TransformDataComponent
                                            , () => true );

        // Pointing the entity's RendererColorSettings at this holder makes color settings applied
        // through the entity land on the particle renderer.
        getEntity().get<RendererColorSettings>(RendererColorSettings.RendererColorSettingsTypeId).Renderer = rendererHolder;
        
        rendererHolder.allocMaterial("ParticleSystem", MaterialUtils.shaderHSBA);
    }

    public void setShader(Shader shader)
    {
        rendererHolder.Shader = shader;
    }
    
    public void setTexture(Str textureName, int srcMode = 5, int dstMode = 10)
    {
        var myTextureRes = Game2.Profile.get<Texture>(textureName); 
        var tex = myTextureRes.Asset();
        rendererHolder.setTexture(tex);
        
        rendererHolder.SrcMode = srcMode;
        rendererHolder.DstMode = dstMode;
        
        // updateShader is called only after the texture and both blend modes are set, so it sees
        // all three.
        rendererHolder.updateShader();
    }
    
    public void setTextureFromMA(Str maName, Str sequence, int frameIndex, int srcMode = 5, int dstMode = 10)
    {
        // The shader change and the blend modes below apply whether or not the lookup finds
        // maName; only the texture and UVs depend on it.
        rendererHolder.Shader = MaterialUtils.shaderUVParticles;

        var serializer = AnimatorRegistry.getJson(maName);

        if (serializer != null)
        {
            Str atlasName = serializer.getStr("atlas");
            
            var myTextureRes = Game2.Profile.get<Texture>(atlasName); 
            var tex = myTextureRes.Asset();
            rendererHolder.setTexture(tex);
        
            var sequenceser = AnimatorRegistry.getSequenceSerializer(serializer, sequence);
            var framesSerializer = sequenceser.getArray("frames");
            
            var frame = AnimatorRegistry.readFrame(framesSerializer, frameIndex);
            // The frame's origin and size become a min/max UV rectangle: origin (0.25, 0.5) with
            // size (0.25, 0.25) gives (0.25, 0.5, 0.5, 0.75).
            rendererHolder.setUVs(frame.myUV.x, frame.myUV.y, frame.myUV.x + frame.myUVSize.x, frame.myUV.y + frame.myUVSize.y);
        }
        else
        {
            Game2.GetDebugLogger(LogCategories.Debug)?.log("red", "Cannot find serializer for " + maName);
        }
        
        rendererHolder.SrcMode = srcMode;
        rendererHolder.DstMode = dstMode;
        
        rendererHolder.updateShader();
    }

    public bool isStopActionDestroy()
    {
        return ParticleSystem.main.stopAction == ParticleSystemStopAction.Destroy;
    }
    
    public void play()
    {
        myParticleSystem.Play();
    }
    
    public void stop()
    {
        myParticleSystem.Stop();
    }
    
    public ParticleSystem ParticleSystem => myParticleSystem;
    

    public bool loop
    {
        get => myMainModule.loop;
        set => myMainModule.loop = value;
    }

    public override void serialize(JsonSerializer serializer)
    {
        serializer.add("class", GetType().ToString());
        
        serializeTransformData(serializer);
    }
    
    public override void unSerialize(JsonSerializer serializer)
    {
        unSerializeTransformData(serializer);
        name = serializer.getString("name", "");
        // A saved name of "BaseObject" is replaced by this class's name; any other name, including
        // the empty default, is kept as read.
        if (name == "BaseObject")
        {
            name = "ParticlesObject";
        }

    }
}

}
