/*
 * Describes one craft recipe loaded from JSON and performs it. unSerialize builds the recipe's
 * features through FeatureFabric and takes the cost and product lists from the feature named
 * craft. completeCraft first checks that every feature can run its actions, then has each spend
 * and act, and finally fires CraftCompleteEvent. The three event classes carry a recipe or a
 * recipe name to listeners.
 */
using System.Collections.Generic;
using Application;
using ni.game.logic.actions;
using ni.game.logic.features;
using SUtils = ni.utils.str;
using ni.serialization;
using ni.events;
using ni.utils.calc;

namespace ni.game.logic.craft
{
    public class CraftRecipe : ISerializable
    {
        private readonly List<FeatureBase> myFeatures = new List<FeatureBase>();
        private List<CalcVarBase> myCost = new List<CalcVarBase>();
        private List<CalcVarBase> myTargetResources = new List<CalcVarBase>();
        
        private SUtils.Str myName;
        private SUtils.Str myType;
        private int myMinLevel;
        private bool myIsOpenByUser;

        private static readonly SUtils.Str str_craft = SUtils.Str.create("craft");

        public SUtils.Str getName()
        {
            return myName;
        }

        public SUtils.Str getType()
        {
            return myType;
        }

        public int getMinLevel()
        {
            return myMinLevel;
        }

        /// <summary>
        /// True when the user opened the recipe or the level reaches minLevel; for example minLevel
        /// 5 with accessLevel 3 is false unless opened, while accessLevel 5 is true.
        /// </summary>
        public bool isAvailable(int accessLevel)
        {
            return isOpenByUser() || (getMinLevel() <= accessLevel);
        }

        public bool isOpenByUser()
        {
            return myIsOpenByUser;
        }

        public void setIsOpenByUser(bool isOpen)
        {
            myIsOpenByUser = isOpen;
        }

        public void unSerialize(JsonSerializer jsonCraft)
        {
            myName = jsonCraft.getStr("recipe");
            myType = jsonCraft.getStr("type");
            // A missing minLevel defaults to 0, which makes the recipe available at any
            // non-negative access level.
            myMinLevel = jsonCraft.getInt("minLevel", 0);

            JsonSerializer.Array features = jsonCraft.getArray("features");
            for (int i = 0, c = features.size(); i < c; i++)
            {
                FeatureBase featureBase = FeatureFabric.loadFromJson(features.getItem(i));
                myFeatures.Add(featureBase);

                // Compared by reference, so this matches only when the feature's name is the same
                // Str instance as str_craft. If several features match, the last one sets cost and
                // product.
                if (ReferenceEquals(featureBase.getName(), str_craft))
                {
                    myCost = featureBase.getCost();

                    // The product list is the variable list of the craft feature's changeVariables
                    // action itself, stored by reference.
                    ChangeVariablesAction changeVariablesAction = (ChangeVariablesAction) featureBase.getActionByType(SystemStrings.str_changeVariables);
                    myTargetResources = changeVariablesAction.myVariables;
                }
            }
        }

        public void serialize(JsonSerializer serializer)
        {
        }

        /// <summary>
        /// Returns false with nothing spent when any feature fails its check; checking and spending
        /// are separate passes, so no feature spends unless all have passed.
        /// </summary>
        public bool completeCraft()
        {
            if (!canBeCompletedCraft())
            {
                return false;
            }

            for (int i = 0, size = myFeatures.Count; i < size; ++i)
            {
                FeatureBase feature = myFeatures[i];

                // The result is not checked here, because canBeCompletedCraft has already tested
                // each feature.
                feature.canDoActionsAndSpend();
                feature.doActions(null, null);
            }

            Game2.Events.fireEvent(new CraftCompleteEvent(this));

            return true;
        }

        public bool canBeCompletedCraft()
        {
            for (int i = 0, size = myFeatures.Count; i < size; ++i)
            {
                if (!myFeatures[i].canDoActions(null))
                {
                    return false;
                }
            }

            return true;
        }

        public List<CalcVarBase> getCraftCost()
        {
            return myCost;
        }

        public List<CalcVarBase> getCraftProduct()
        {
            return myTargetResources;
        }
    }


    public class CraftRecipeOpenEvent: AbstractEvent
    {
        public string myCraftRecipeName;
        
        public CraftRecipeOpenEvent(string craftRecipeName)
        {
            myCraftRecipeName = craftRecipeName;
        }
    }

    public class CraftCompleteEvent : AbstractEvent
    {
        public CraftRecipe myCraftRecipe;
        
        public CraftCompleteEvent(CraftRecipe craftRecipe)
        {
            myCraftRecipe = craftRecipe;
        }
    }
    
    public class CraftRecipeTimeToUseEvent : AbstractEvent
    {
        public CraftRecipe RECIPE;
        
        public CraftRecipeTimeToUseEvent(CraftRecipe recipe)
        {
            RECIPE = recipe;
        }
    }
}
