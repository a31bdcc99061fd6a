/*
 * Static accessors return fixed, project-relative asset folder and file paths as forward-slash
 * strings, so callers build paths from one place instead of repeating the literals.
 */
namespace Game
{
	public abstract class ResourcePaths
	{
		public static string LoggerConfigPath()
		{
			return "Assets/Resources/Common/Config/loggerConfig.txt";
		}

		public static string ConfigFolder()
		{
			return "Assets/Resources/Common/Config";
		}

		public static string DataFolder()
		{
			return "Assets/Resources/Common/Data";
		}

		public static string LevelsFolder()
		{
			return "Assets/Resources/Common/Data/Levels";
		}

		public static string ColorUi()
		{
			return "Assets/Resources/Common/Extra";
		}

		public static string TexturesFolder()
		{
			return "Assets/Resources/Common/Textures";
		}

		public static string ResourcesFolder()
		{
			return "Assets/Resources";
		}

		public static string IconsFolder()
		{
			return "Assets/Resources/Common/Icons";
		}

		public static string IconsCEFolder()
		{
			// Built on ColorUi(), so this folder lies under the Extra folder rather than beside
			// IconsSEFolder.
			return ColorUi() + "/IconsCE";
		}

		public static string IconsSEFolder()
		{
			return "Assets/Resources/Common/IconsSE";
		}
	}
}
