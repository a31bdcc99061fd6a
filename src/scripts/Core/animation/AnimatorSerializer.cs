/*
 * Builds an atlas description in the JSON layout that AnimatorRegistry reads, with atlas path,
 * version and format at the top and object entries added one at a time. The result is written to a
 * text file.
 */
using ni.serialization;
using ni.utils.str;
using Game;

namespace ni.animation
{
	public class AnimatorSerializer
	{
		private JsonSerializer.Array myObjects;
		private JsonSerializer.Array myAnimations;
		private readonly Str myAtlasName;
		private readonly JsonSerializer mySerializer = new JsonSerializer();

		public AnimatorSerializer(Str atlasName, string atlasPath, AnimatorType animatorType)
		{
			myAtlasName = atlasName;
			mySerializer.add("atlas", atlasPath);
			mySerializer.add("ver", "1.0");
			mySerializer.add("format", animatorType.ToString());
		}

		public Str Atlas
		{
			get
			{
				return myAtlasName;
			}
		}

		/// <summary>
		/// The array is added to the document on first use, so a file with no objects has no
		/// "objects" key.
		/// </summary>
		private JsonSerializer.Array Objects
		{
			get
			{
				if (myObjects == null)
				{
					myObjects = mySerializer.addArray("objects", null);
				}
				return myObjects;
			}
		}

		public JsonSerializer.Array Animations
		{
			get
			{
				if (myAnimations == null)
				{
					myAnimations = mySerializer.addArray("animations", null);
				}
				return myAnimations;
			}
		}

		public void addObject(AnimatorObjectSerializer animatorObject)
		{
			Objects.addItem(animatorObject.Serializer);
		}

		public void writeToFile(string filePath, bool format = false)
		{
			TextFile file = new TextFile(filePath);
			if (format)
			{
				file.WriteAll(mySerializer.serialize());
			}
			else
			{
				// The compact form also strips newline characters, leaving the whole document on
				// one line.
				file.WriteAll(mySerializer.serializeWithoutIndent().Replace("\n", string.Empty).Replace("\r", string.Empty));
			}
		}

	}
}
