/*
 * Opens a UI window chosen by name, with its layer picked from a type string. Both come from
 * manuscript variables. The expression completes in one call.
 */
using Application;
using ni.ui;
using ni.utils;
using ni.utils.str;

namespace ni.manuscript.expressions.functions
{
    public class OpenWindow : BinaryFunctionExpression
    {
        public OpenWindow() : base("openWindow")
        {
        }

        public override IManuscriptExpression create()
        {
            return new OpenWindow();
        }

        public override bool execute(Manuscript script, float deltaTime)
        {
            VarExpression windowName = script.getVar(myVar1);
            VarExpression windowType = script.getVar(myVar2);

            // Popup is the fallback. Any string other than the four listed, including empty, opens
            // a popup.
            WindowType type = WindowType.Popup;
            switch (windowType.getValue())
            {
                case "System":
                    type = WindowType.System;
                    break;
                case "Form":
                    type = WindowType.Form;
                    break;
                case "HUD":
                    type = WindowType.HUD;
                    break;
                case "Tooltip":
                    type = WindowType.Tooltip;
                    break;
            }

            // System windows open through openWindowWithFog. Every other type uses openWindow.
            if ( type == WindowType.System ) {
                Game2.Windows.openWindowWithFog<UIWindowBaseObject>(Str.create( windowName.getValue()), type, null );
            } else {
                Game2.Windows.openWindow<UIWindowBaseObject>(Str.create( windowName.getValue()), type, null, false );
            }

            return true;
        }
    }
}
