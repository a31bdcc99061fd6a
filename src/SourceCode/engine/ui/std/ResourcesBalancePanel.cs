/*
 * A panel that pauses level logic while open and lists every "resource" variable plus the worker
 * variable. Each appears as a disabled button showing name=start value, followed by "-" and "+"
 * buttons that change both the level's start value and the live variable. Apply writes the current
 * start values into a JSON file under the level number and closes the panel; X closes it without
 * writing. Both close paths set the destroyed flag, destroy the GameObject and unpause.
 */
using System.Collections.Generic;
using Application;
using EditorEvents;
using Game;
using ni.game.based;
using ni.serialization;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ni.ui.std
{
public class ResourcesBalancePanel : PanelStd
{
    /// <summary>
    /// Set by both close handlers; the C# object outlives its destroyed GameObject, so callers use
    /// isDestroyed to tell it is gone.
    /// </summary>
    private bool myDestroyed;

    public bool isDestroyed()
    {
        return myDestroyed;
    }

    /// <summary>
    /// Buttons are placed on a grid of 20-unit cells: createButton multiplies its cell index by
    /// FRAME_WIDTH.
    /// </summary>
    const int FRAME_WIDTH = 20;
    const int FRAME_HEIGHT = 20;

    public static ResourcesBalancePanel create()
    {
        // Pauses before building; only the Apply and X handlers unpause, so the pause holds for as
        // long as the panel is open.
        GameTime.SetPausedByLevelLogic(true);
        ResourcesBalancePanel panel = new ResourcesBalancePanel();

        panel._init("ResourcesBalancePanel", new Color(0.2f, 0.2f, 0.2f, 1));
        panel.setRectTransform(new Vector2(300, 0), new Vector2(100, FRAME_HEIGHT));
        List<CalcVarBase> resourcesVars = Game2.MainLogic.getVariables(Str.create("resource"));
        for (int i = 0; i < resourcesVars.Count; i++)
        {
            CalcVarBase resVar = resourcesVars[i];
            // Each control takes 7 cells: the 100-wide caption covers cells 0 to 4, "-" sits at 5
            // and "+" at 6. For example, the third resource (i = 2) starts at cell 14, which is x
            // = 280. Resources step by the configured amount.
            panel.createResourceControl(i * 7, resVar, Configuration.GetResourceBalancePanelAmountStep());
        }
        CalcVarBase worker = Game2.MainLogic.getVariable(game.logic.SystemStrings.str_worker);
        // The worker control follows the last resource and always steps by 1.
        panel.createResourceControl(resourcesVars.Count * 7, worker, 1);

        // apply
        TextStd applyText;
        // The Apply button is placed at cell resourcesVars.Count * 9 and is 80 units wide.
        panel.createButton(resourcesVars.Count * 9 + 0, 80, "Apply", out applyText).onClick.AddListener(() =>
        {
            // Starts from the file's existing JSON when the file exists, otherwise from an empty
            // serializer, then adds this level's object keyed by the level number before writing
            // the whole document back.
            string path = "Assets/DontCommit/Resources/Common/Config/LevelStartDataBalance.txt";
            JsonSerializer js;
            if (System.IO.File.Exists(path))
            {
                TextFile d = new TextFile(path);
                js = JsonSerializer.createFromText(d.ReadAll());
            }
            else
            {
                js = new JsonSerializer();
            }
            
            JsonSerializer l = js.addObject(LevelObject.getLevelObject().getLevelNum() + "");
            for (var index = 0; index < resourcesVars.Count; index++)
            {
                CalcVarBase res = resourcesVars[index];
                // Values are read back from the level's start values, not from the live variables,
                // so they reflect what the steppers stored.
                l.add(res.getName().String, getValue(LevelObject.getLevelObject(), res));
            }
            l.add(worker.getName().ToString(), getValue(LevelObject.getLevelObject(), worker));
            TextFile d2 = new TextFile(path);
            d2.WriteAll(js.serialize());
            
            panel.myDestroyed = true;
            BaseObject.destroy(panel.gameObject, 0f);
            GameTime.SetPausedByLevelLogic(false);
        });

        // close
        TextStd closeText;
        // The close button is placed at cell resourcesVars.Count * 8 + 3.
        panel.createButton(resourcesVars.Count * 8 + 3, FRAME_WIDTH, "X", out closeText).onClick.AddListener(() =>
        {
            panel.myDestroyed = true;
            BaseObject.destroy(panel.gameObject, 0f);
            GameTime.SetPausedByLevelLogic(false);
        });
        return panel;
    }

    /// <summary>
    /// x is a cell index but width is in units. ColorBlock is a struct, so it is copied, edited and
    /// assigned back; editing button.colors in place would not change the button. The
    /// colorMultiplier of 5 brightens the tint, and green shows on hover.
    /// </summary>
    private ButtonStd createButton(int x, int width, string buttonText, out TextStd text)
    {
        float gray = 0.5f;
        Color backColor = new Color(gray, gray, gray, 1);
        ButtonStd button = UIHelper.createSimpleButton("button", backColor);
        button.setAlignment(AlignmentStd.TopLeft);
        button.setRectTransform(new Vector2(x * FRAME_WIDTH, 0), new Vector2(width, FRAME_HEIGHT));
        ColorBlock colors = button.colors;
        colors.colorMultiplier = 5;
        colors.normalColor = backColor;
        colors.highlightedColor = Color.green;
        button.colors = colors;
        addChild(button);

        // text
        text = createText(buttonText);
        button.addChild(text);
        return button;
    }

    /// <summary>
    /// The text is stretched over its parent button and centred, so it fills whatever size the
    /// button has.
    /// </summary>
    private TextStd createText(string txt)
    {
        TextStd text = UIHelper.createText("txt");
        text.setRectTransform(new Vector2(0, 0), new Vector2(0, 0));
        text.setAlignment(AlignmentStd.StretchStretch);
        text.color = Color.black;
        text.font = FontStyleData.LoadFont(Str.create("Arial"));
        text.fontSize = 16;
        text.alignment = TextAnchor.MiddleCenter;
        text.text = txt;
        return text;
    }

    /// <summary>
    /// Returns 0 when the level has no start value for the variable; otherwise the value is
    /// converted to int.
    /// </summary>
    private static int getValue(LevelObject lo, CalcVarBase varBase)
    {
        int val = 0;
        object objVal = lo.getStartValue(varBase.getName());
        if (null != objVal)
            val = TypeConvert.asInt(objVal);
        return val;
    }

    /// <summary>
    /// step defaults to 0, which makes both steppers leave the value unchanged. The lambdas capture
    /// lo, varBase, step and resText, so each pair of buttons updates only its own caption.
    /// </summary>
    private void createResourceControl(int x, CalcVarBase varBase, int step = 0)
    {
        LevelObject lo = LevelObject.getLevelObject();
        TextStd resText;
        // Disabling the Button component stops clicks on the caption while its label is still
        // rewritten by the steppers.
        createButton(x + 0, 100, varBase.getName().String + "="
                + getValue(lo, varBase), out resText).enabled = false;

        TextStd button0Text;
        ButtonStd button0 = createButton(x + 5, FRAME_WIDTH, "-", out button0Text);

        TextStd button1Text;
        ButtonStd button1 = createButton(x + 6, FRAME_WIDTH, "+", out button1Text);

        button0.onClick.AddListener(() =>
        {
            int curVar = getValue(lo, varBase);
            // Only a positive start value is decreased, and the full step is subtracted, so a
            // value of 3 with a step of 5 becomes -2.
            if (curVar > 0)
            {
                lo.setStartValue(varBase.getName(), curVar - step);
                varBase.dec(step);
                // The caption re-reads the stored start value, so it shows what the level actually
                // kept.
                resText.text = varBase.getName().String + "=" + lo.getStartValue(varBase.getName());
            }
        });
        button1.onClick.AddListener(() =>
        {
            int curVar = getValue(lo, varBase);
            lo.setStartValue(varBase.getName(), curVar + step);
            varBase.inc(step);
            resText.text = varBase.getName().String + "=" + lo.getStartValue(varBase.getName());
        });
        
    }
}
}
