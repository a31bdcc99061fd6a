/*
 * Holds one Unity prefab instance, loaded by resource path through Game2.Profile and parented
 * under this object's transform at a stored local X/Y offset. unSerialize reads the path, the
 * offsets and the deffered flag, then instantiates at once unless deffered, in which case
 * createPrefab must be called later. serialize copies the live instance's local position back into
 * the offsets before writing them.
 */
using Application;
using Database;
using Game;
using ni.camera;
using ni.game.logic;
using ni.serialization;
using ni.utils.debug;
using ni.utils.str;
using UnityEngine;

namespace ni.game.based {


public class PrefabObject : BaseObject
{
    public Str myResPath = Str.create("Prefabs/smoke");
    protected PrefabObject()
    {
    }

    public SentinelRecord PrefabActivator = null;
    private GameObject myPrefabInstance;
    public bool myIsDeffered;
    public float myObjectX;
    public float myObjectY;
    
    protected override void onCreated()
    {
        
    }


    public override void serialize(JsonSerializer serializer)
    {
        serializer.add("class", GetType().ToString());
        serializer.add("resPath", myResPath);
        serializer.add("deffered", myIsDeffered);
        
        if (myPrefabInstance != null)
        {
            myObjectX = myPrefabInstance.transform.localPosition.x;
            myObjectY = myPrefabInstance.transform.localPosition.y;
        }
        
        // Zero offsets are left out of the JSON; unSerialize reads them back with a default of 0,
        // so the round trip gives the same values.
        if (myObjectX != 0)
        {
            serializer.add("objX", myObjectX);
        }
        if (myObjectY != 0)
        {
            serializer.add("objY", myObjectY);
        }
        
        serializeTransformData(serializer);
    }



    public override void unSerialize(JsonSerializer serializer)
    {
        myResPath = serializer.getStr("resPath");
        myIsDeffered = serializer.getBool("deffered", false);
        myObjectX = serializer.getFloat("objX" ,0);
        myObjectY = serializer.getFloat("objY" ,0);
        
        // The offsets are read before this call because setFromResource places the new instance at
        // myObjectX/myObjectY.
        if (!myIsDeffered)
        {
            setFromResource(myResPath);
        }
        
        unSerializeTransformData(serializer);
        name = serializer.getString("name", "");
        if (name == "BaseObject")
        {
            name = "PrefabObject";
        }
    }

    [MethodMarker]
    public void createPrefab()
    {
        setFromResource(myResPath);
    }


    public GameObject getPrefabInstance()
    {
        return myPrefabInstance;
    }


    public void destroyPrefabInstance()
    {
        destroy(myPrefabInstance);
        myPrefabInstance = null;
    }


    public TPrefabInstance getPrefabInstance<TPrefabInstance>()
    {
        // Needs an existing instance: before setFromResource, or after destroyPrefabInstance,
        // myPrefabInstance is null and this call throws.
        return myPrefabInstance.GetComponent<TPrefabInstance>();
    }

    public void setFromResource(Str resPath)
    {
        if (myPrefabInstance != null)
        {
            destroy(myPrefabInstance);
            myPrefabInstance = null;
        }

        // The path is stored before the lookup, so if a missing resource throws below, myResPath
        // already names it and the old instance is gone.
        myResPath = resPath;

        var res = Game2.Profile.get<GameObject>(resPath);

        if (res == null)
        {
            throw new StateException("Cannot find resource: " + resPath);
        }
        
        GameObject go = res.Asset();
        Guard.NullLocalVariable(go, "go");
        myPrefabInstance = Object.Instantiate(go, transform);
        myPrefabInstance.transform.localPosition = new Vector3(myObjectX, myObjectY, 0);
        myPrefabInstance.transform.localScale = Vector3.one;
    }
}
    
}
