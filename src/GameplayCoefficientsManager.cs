/*
 * Keeps four process-wide tables of float multipliers keyed by Str: character speed, character
 * work time, production time and cost. All four live in static fields that every caller shares.
 * Values come in through the per-table setters, through setCoefficientWithType (which routes by a
 * type Str) or through unserialize, and the getters read them back. serialize writes each table
 * into its own named JSON array of key/value items, and unserialize reads the same array names
 * back. reset empties all four tables; since unserialize only adds or overwrites entries, calling
 * reset first is what drops keys that are absent from the loaded data.
 */
using App.Trees;
using ni.serialization;
using ni.utils.str;

namespace ni.game.logic {
    public partial class GameplayCoefficientsManager {
        /// <summary>
        /// Field names inside every serialized item; serializeMapToArray writes them and
        /// unserializeArrayToMap reads them, so renaming either one stops data written under the
        /// old name from loading.
        /// </summary>
        private static readonly Str str_key = Str.create("key");
        private static readonly Str str_value = Str.create("value");

        /// <summary>
        /// Type tags recognised by setCoefficientWithType; the comparison there is by reference, so
        /// a caller's type matches only when it is the very same Str instance as one of these
        /// fields.
        /// </summary>
        private static readonly Str str_characterSpeed = Str.create("characterSpeed");
        private static readonly Str str_characterWorkTIme = Str.create("characterWorkTIme");
        private static readonly Str str_productionTime = Str.create("productionTime");
        private static readonly Str str_cost = Str.create("cost");

        /// <summary>
        /// One table per coefficient kind; because they are static, every caller shares them until
        /// reset clears them.
        /// </summary>
        private static KeyValueMap<Str, float> myCharacterSpeedCoefficientMap = new KeyValueMap<Str, float>();
        private static KeyValueMap<Str, float> myCharacterWorkTimeCoefficientMap = new KeyValueMap<Str, float>();
        private static KeyValueMap<Str, float> myProductionTimeCoefficientMap = new KeyValueMap<Str, float>();
        private static KeyValueMap<Str, float> myCostCoefficientMap = new KeyValueMap<Str, float>();

        /// <summary>
        /// Clears all four tables, after which every getter reports 1.0 for every key.
        /// </summary>
        public static void reset()
        {
            myCharacterSpeedCoefficientMap.Clear();
            myCharacterWorkTimeCoefficientMap.Clear();
            myProductionTimeCoefficientMap.Clear();
            myCostCoefficientMap.Clear();
        }

        /// <summary>
        /// Routes by reference identity of type; a type that is not one of the four tag instances,
        /// including null, matches no branch, so the call does nothing and raises no error.
        /// </summary>
        public static void setCoefficientWithType(Str type, Str key, float value)
        {
            if (ReferenceEquals(type, str_characterSpeed))
                setModifierValue(key, value, myCharacterSpeedCoefficientMap);
            else if (ReferenceEquals(type, str_characterWorkTIme))
                setModifierValue(key, value, myCharacterWorkTimeCoefficientMap);
            else if (ReferenceEquals(type, str_productionTime))
                setModifierValue(key, value, myProductionTimeCoefficientMap);
            else if (ReferenceEquals(type, str_cost))
                setModifierValue(key, value, myCostCoefficientMap);
        }

        public static float getCharacterSpeedCoefficient(Str key)
        {
            return getModifierValue(key, myCharacterSpeedCoefficientMap);
        }

        public static float getCharacterWorkTimeCoefficient(Str key)
        {
            return getModifierValue(key, myCharacterWorkTimeCoefficientMap);
        }

        public static float getProductionTimeCoefficient(Str key) { return getModifierValue(key, myProductionTimeCoefficientMap); }

        public static float getCostCoefficient(Str key) { return getModifierValue(key, myCostCoefficientMap); }

        public static void setCharacterSpeedCoefficient(Str key, float value) { setModifierValue(key, value, myCharacterSpeedCoefficientMap); }

        public static void setCharacterWorkTimeCoefficient(Str key, float value) { setModifierValue(key, value, myCharacterWorkTimeCoefficientMap); }

        public static void setProductionTimeCoefficient(Str key, float value) { setModifierValue(key, value, myProductionTimeCoefficientMap); }

        public static void setCostCoefficient(Str key, float value) { setModifierValue(key, value, myCostCoefficientMap); }

        /// <summary>
        /// Missing keys read as 1.0 rather than 0, so a key with no stored entry and a key stored
        /// as 1.0 look the same to callers; for example, with only "wood" stored as 1.5, "wood"
        /// gives 1.5 and "stone" gives 1.0.
        /// </summary>
        private static float getModifierValue(Str key, KeyValueMap<Str, float> map)
        {
            if (map.ContainsKey(key)) return map.Get(key);
            else return 1.0f;
        }
        /// <summary>
        /// Every store path, including setCoefficientWithType and unserialize, ends here.
        /// </summary>
        private static void setModifierValue(Str key, float value, KeyValueMap<Str, float> map)
        {
            map.Set(key, value);
        }

        /// <summary>
        /// Adds the four arrays to the given container, or to a new one when it is null, so the
        /// coefficients can sit inside a larger save object; the array names must match the ones
        /// unserialize reads.
        /// </summary>
        public static JsonSerializer serialize(JsonSerializer coefficientsContainer = null)
        {
            if (coefficientsContainer == null)
                coefficientsContainer = new JsonSerializer();

            JsonSerializer.Array characterSpeedCoefficientsContainer = coefficientsContainer.addArray("CharacterSpeedCoefficients");
            JsonSerializer.Array characterWorkTImeCoefficientsContainer = coefficientsContainer.addArray("CharacterWorkTImeCoefficients");
            JsonSerializer.Array productionTimeCoefficientsContainer = coefficientsContainer.addArray("ProductionTimeCoefficients");
            JsonSerializer.Array costCoefficientsContainer = coefficientsContainer.addArray("CostCoefficients");

            serializeMapToArray(myCharacterSpeedCoefficientMap, characterSpeedCoefficientsContainer);
            serializeMapToArray(myCharacterWorkTimeCoefficientMap, characterWorkTImeCoefficientsContainer);
            serializeMapToArray(myProductionTimeCoefficientMap, productionTimeCoefficientsContainer);
            serializeMapToArray(myCostCoefficientMap, costCoefficientsContainer);

            return coefficientsContainer;
        }

        /// <summary>
        /// Writes one item per map entry, with the key under "key" and the value under "value"; an
        /// empty map gives an empty array.
        /// </summary>
        private static void serializeMapToArray(KeyValueMap<Str, float> map, JsonSerializer.Array array)
        {
            foreach (var pair in map)
            {
                JsonSerializer serializer = array.addItem();
                serializer.add(str_key.String, pair.Key);
                serializer.add(str_value.String, pair.Value);
            }
        }

        /// <summary>
        /// Entries are merged into whatever the tables already hold; if getArray returns null for
        /// one name, that table is left as it was.
        /// </summary>
        public static void unserialize(JsonSerializer coefficientsContainer)
        {
            JsonSerializer.Array characterSpeedCoefficientsContainer = coefficientsContainer.getArray("CharacterSpeedCoefficients");
            JsonSerializer.Array characterWorkTImeCoefficientsContainer = coefficientsContainer.getArray("CharacterWorkTImeCoefficients");
            JsonSerializer.Array productionTimeCoefficientsContainer = coefficientsContainer.getArray("ProductionTimeCoefficients");
            JsonSerializer.Array costCoefficientsContainer = coefficientsContainer.getArray("CostCoefficients");

            unserializeArrayToMap(characterSpeedCoefficientsContainer, myCharacterSpeedCoefficientMap);
            unserializeArrayToMap(characterWorkTImeCoefficientsContainer, myCharacterWorkTimeCoefficientMap);
            unserializeArrayToMap(productionTimeCoefficientsContainer, myProductionTimeCoefficientMap);
            unserializeArrayToMap(costCoefficientsContainer, myCostCoefficientMap);
        }

        private static void unserializeArrayToMap(JsonSerializer.Array array, KeyValueMap<Str, float> map)
        {
            if (array != null)
                for (int i = 0; i < array.size(); i++)
                {
                    JsonSerializer serializer = array.getItem(i);
                    // A missing value field falls back to 1.0, the same value the getters report
                    // for absent keys, so such an item reads the same as having no entry.
                    setModifierValue(serializer.getStr(str_key.String), serializer.getFloat(str_value.String, 1.0f), map);
                }
        }
    }
}
