/*
 * Builds a sprite atlas from texture paths added with AddTexturePath or gathered by
 * CollectTextures. CollectTextures hands each added folder, a recursive *.png search and the
 * texturePaths list to PathUtils.A. Build then loads every path as a Texture2D and packs them into
 * one texture. It writes a compact JSON text file of per-sprite rectangles and a PNG of the atlas
 * to outputFolder, and generates an enum from the sprite names.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game

{

public class SpriteAtlasBuilder
{
    private List<string> folders = new List<string>();

    private List<string> texturePaths = new List<string>();

    public void AddFolder(string folder)
    {
        folders.Add(folder);
    }

    public void AddTexturePath(string path)
    {
        texturePaths.Add(path);
    }

    public void CollectTextures()
    {
        for (var i = 0; i < folders.Count; i++)
        {
            PathUtils.A(texturePaths, folders[i], "*.png", System.IO.SearchOption.AllDirectories);
        }
    }

    public void Build(string outputFolder, string atlasName)
    {
        var array = new string[texturePaths.Count];
        var textures = new Texture2D[texturePaths.Count];
        for (var i = 0; i < texturePaths.Count; i++)
        {
            var path = texturePaths[i];
            var text = PathUtils.a(path);
            // Drops as many leading characters as the prefix has without checking that they match,
            // so every path must sit under that folder; a shorter string throws.
            text = text.Substring("Assets/Resources/Common/".Length);
            var fileNameWithoutExtension = PathUtils.B(path);
            array[i] = fileNameWithoutExtension;
            textures[i] = global::Application.Game2.Profile.b<Texture2D>(ni.utils.str.Str.create(text + "/" + fileNameWithoutExtension)).B();
        }

        var jsonSerializer = new ni.serialization.JsonSerializer();
        var array2 = jsonSerializer.addArray("uv");
        var texture2D = new Texture2D(1024, 1024);
        // Packs with no padding into at most 1024 pixels per side. Unity returns rectangles in
        // 0-to-1 UV units in the same order as textures, so index j also matches array[j].
        var array3 = texture2D.PackTextures(textures, 0, 1024);
        ((Object)texture2D).name = atlasName;
        texture2D.Apply();
        // Values are UV fractions, not pixels: a 256-pixel-wide sprite in a 1024-wide atlas is
        // written with w 0.25.
        for (var j = 0; j < array3.Length; j++)
        {
            var rect = array3[j];
            var jsonSerializer2 = array2.addItem();
            jsonSerializer2.add("n", array[j]);
            jsonSerializer2.add("x", rect.x);
            jsonSerializer2.add("y", rect.y);
            jsonSerializer2.add("w", rect.size.x);
            jsonSerializer2.add("h", rect.size.y);
        }

        var textFile = new TextFile(outputFolder + "/" + ((Object)texture2D).name + ".txt");
        textFile.WriteAll(jsonSerializer.serializeWithoutIndent());
        ni.utils.generators.EnumGenerator.generateEnum("AtlasEnum", "SandboxAtlasEnum", array);

        var fileStream = new System.IO.FileStream(outputFolder + "/" + ((Object)texture2D).name + ".png", System.IO.FileMode.Create);
        var binaryWriter = new System.IO.BinaryWriter(fileStream);
        binaryWriter.Write(texture2D.EncodeToPNG());
        binaryWriter.Close();
        fileStream.Close();
    }
}
}
