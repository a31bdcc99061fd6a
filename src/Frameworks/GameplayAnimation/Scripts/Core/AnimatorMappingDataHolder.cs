using ni.utils.str;
using App.Trees;

namespace ni.animation
{
	/// <summary>
	/// Содержит параметры анимации.
	/// Хранит название анимируемого объекта, категорию в которую нужно скрыть, 
	/// и таблицу связи спрайтовых последовательностей имён по которой должен произойти переход 
	/// при воспроизведении анимации.
	/// </summary>
	public class AnimatorMappingDataHolder
	{
		/// <summary>
		/// Конструктор для AnimatorMappingData типа
		/// </summary>
		public AnimatorMappingDataHolder()
		{
			// mySequencesMap is left null here and has no setter, so sequencesMap stays null for
			// holders built with this constructor.
			myName = Str.Empty;
			myTargetName = Str.Empty;
			myTargetCategory = Str.Empty;
			myHideIntoCategory = Str.Empty;
		}

		/// <summary>
		/// Конструктор для AnimatorMappingData типа
		/// </summary>
		/// <param name="name">Имя анимации</param>
		/// <param name="targetName">Имя анимируемого объекта</param>
		/// <param name="targetCategory">Категория анимируемого объекта</param>
		/// <param name="hideIntoCategory">Категория объекта, в который нужно скрыть анимируемый объект после окончания анимации</param>
		/// <param name="sequencesMap">Таблица связи последовательностей</param>
		public AnimatorMappingDataHolder(Str name, Str targetName, Str targetCategory, Str hideIntoCategory, KeyValueMap<Str, Str> sequencesMap)
		{
			myName = name;
			myTargetName = targetName;
			myTargetCategory = targetCategory;
			myHideIntoCategory = hideIntoCategory;
			mySequencesMap = sequencesMap;
		}
		
		/// <summary>
		/// The four names are public fields and can be changed after construction; the sequence map
		/// can only be read, through sequencesMap.
		/// </summary>
		public Str myName;
		public Str myTargetName;
		public Str myTargetCategory;
		public Str myHideIntoCategory;

		private KeyValueMap<Str, Str> mySequencesMap;

		/// <summary>
		/// Таблица связи спрайтовых последовательностей имён
		/// </summary>
		public KeyValueMap<Str, Str> sequencesMap
		{
			get { return mySequencesMap; }
		}
	}
}
