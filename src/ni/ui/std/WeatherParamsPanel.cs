/*
 * Builds a debug panel whose rows edit the current level's start weather values. create() reads
 * the level's startValues once. Each value row pairs a read-only label with - and + buttons. Their
 * closures call the row's getter and setter on that shared data object, refresh the label and ask
 * the level to rebuild its weather effects. Rows are stacked by nextRow, which counts them in
 * myRows, so the panel's height can be set only after the last row is added.
 */
using System;
using EditorEvents;
using ni.core;
using ni.game.based;
using ni.utils.str;
using UnityEngine;

namespace ni.ui.std
{
    /// <summary>
    /// Debug panel (DebugTools.ShowWeatherPanel) to tune the weather of the current level: particle size,
    /// angles, intensity, speed and darkness of the level's start data (LevelsWeather), each with -/+ buttons,
    /// a lightning switch; every change builds the weather of the level again. "X" closes the panel.
    /// </summary>
    public class WeatherParamsPanel : PanelStd
    {
        private const int ROW_HEIGHT = 20;
        private const int LABEL_WIDTH = 200;
        private const int BUTTON_WIDTH = 20;

        /// <summary>
        /// Rows placed so far; nextRow advances it and create uses the final count for the panel
        /// height.
        /// </summary>
        private int myRows;

        public static WeatherParamsPanel create()
        {
            WeatherParamsPanel panel = new WeatherParamsPanel();
            panel._init("WeatherParamsPanel", new Color(0.2f, 0.2f, 0.2f, 1f));

            LevelObject level = LevelObject.getLevelObject();
            LevelData data = level != null ? level.startValues : null;
            // A missing level or missing start data both give a single label; in the else branch
            // level is non-null, so the closures may call it.
            if (data == null)
            {
                panel.createLabel("No weather data for this level");
            }
            else
            {
                panel.createLabel("Weather: " + data.Weather + " (" + data.WeatherAnimator + " / " + data.WeatherSequence + ")");
                panel.createValueRow("StartSizeX", 0.05f, () => data.WeatherStartSizeX, v => data.WeatherStartSizeX = v, level);
                panel.createValueRow("StartSizeY", 0.05f, () => data.WeatherStartSizeY, v => data.WeatherStartSizeY = v, level);
                panel.createValueRow("ParticleAngle", 5f, () => data.WeatherParticleAngle, v => data.WeatherParticleAngle = v, level);
                panel.createValueRow("Angle", 5f, () => data.WeatherAngle, v => data.WeatherAngle = v, level);
                // Intensity and Speed stay at or above zero and DarknessAlpha in [0, 1]; e.g.
                // Intensity 5 minus step 10 gives Max(0, -5) = 0.
                panel.createValueRow("Intensity", 10f, () => data.WeatherIntensity, v => data.WeatherIntensity = Mathf.Max(0f, v), level);
                panel.createValueRow("Speed", 0.5f, () => data.WeatherSpeed, v => data.WeatherSpeed = Mathf.Max(0f, v), level);
                panel.createValueRow("DarknessAlpha", 0.05f, () => data.DarknessAlpha, v => data.DarknessAlpha = Mathf.Clamp01(v), level);

                TextStd lightningText;
                int y = panel.nextRow();
                panel.createButton(0, y, LABEL_WIDTH + 2 * BUTTON_WIDTH, lightningLabel(data), out lightningText).onClick.AddListener(() =>
                {
                    data.IsLightning = !data.IsLightning;
                    lightningText.text = lightningLabel(data);
                    level.createWeatherEffects();
                });
            }

            TextStd closeText;
            // Placed at x 240 on row 0, right of the 240-wide first label and inside the 260-wide
            // panel.
            panel.createButton(LABEL_WIDTH + 2 * BUTTON_WIDTH, 0, BUTTON_WIDTH, "X", out closeText).onClick.AddListener(() =>
            {
                BaseObject.destroy(panel.gameObject, 0f);
            });

            // Must come after all rows: height is myRows * 20, e.g. 9 rows with data give 180 and
            // the single no-data label gives 20.
            panel.setRectTransform(new Vector2(300, 0), new Vector2(LABEL_WIDTH + 3 * BUTTON_WIDTH, panel.myRows * ROW_HEIGHT));
            return panel;
        }

        private static string lightningLabel(LevelData data)
        {
            return "Lightning: " + (data.IsLightning ? "on" : "off");
        }

        private int nextRow()
        {
            // Returns the current row's top offset, then advances, giving 0, 20, 40 and so on.
            return myRows++ * ROW_HEIGHT;
        }

        private void createLabel(string text)
        {
            TextStd label;
            createButton(0, nextRow(), LABEL_WIDTH + 2 * BUTTON_WIDTH, text, out label).enabled = false;
        }

        private void createValueRow(string name, float step, Func<float> getter, Action<float> setter, LevelObject level)
        {
            int y = nextRow();
            TextStd valueText;
            // A disabled button holds the label, so it cannot be clicked.
            createButton(0, y, LABEL_WIDTH, rowLabel(name, getter()), out valueText).enabled = false;

            TextStd minusText;
            createButton(LABEL_WIDTH, y, BUTTON_WIDTH, "-", out minusText).onClick.AddListener(() =>
            {
                setter(getter() - step);
                // The label reads back through the getter, so it shows the value after the
                // setter's clamping.
                valueText.text = rowLabel(name, getter());
                level.createWeatherEffects();
            });

            TextStd plusText;
            createButton(LABEL_WIDTH + BUTTON_WIDTH, y, BUTTON_WIDTH, "+", out plusText).onClick.AddListener(() =>
            {
                setter(getter() + step);
                valueText.text = rowLabel(name, getter());
                level.createWeatherEffects();
            });
        }

        private static string rowLabel(string name, float value)
        {
            // Invariant culture and at most three decimals, so 0.05 + 0.05 shows as 0.1 with a dot
            // as separator.
            return name + "=" + value.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
        }

        private ButtonStd createButton(int x, int y, int width, string buttonText, out TextStd text)
        {
            float gray = 0.5f;
            Color backColor = new Color(gray, gray, gray, 1);
            ButtonStd button = UIHelper.createSimpleButton("button", backColor);
            button.setAlignment(AlignmentStd.TopLeft);
            // y is negated because rows are placed downward from the top-left corner.
            button.setRectTransform(new Vector2(x, -y), new Vector2(width, ROW_HEIGHT));
            addChild(button);

            text = UIHelper.createText("txt");
            // Zero offsets with stretch alignment make the text fill its button.
            text.setRectTransform(new Vector2(0, 0), new Vector2(0, 0));
            text.setAlignment(AlignmentStd.StretchStretch);
            text.color = Color.black;
            text.font = FontStyleData.LoadFont(Str.create("Arial"));
            text.fontSize = 14;
            text.alignment = TextAnchor.MiddleCenter;
            text.text = buttonText;
            button.addChild(text);
            return button;
        }
    }
}
