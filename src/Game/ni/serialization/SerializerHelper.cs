/*
 * Converts Unity enums, colors and number lists to and from the strings stored in serialized data.
 * It also turns a semicolon-separated list of simple expressions into calc-variable operations.
 * The font style, anchor and alignment readers fall back to the enum default on unknown text,
 * while keyCodeFromString throws. Expression input flows from
 * createExpressionsAndVariablesFromString to processOperation, which picks the operator, and on to
 * process. process builds the variables, appends an operation and, for $ references, registers a
 * rule on the main logic manager.
 */
using System;
using App.Trees;
using ni.utils.calc;
using ni.utils.math;
using ni.utils.str;
using UnityEngine;

namespace ni.serialization

{

public static class SerializerHelper
{
    /// <summary>
    /// Null or empty text gives KeyCode.None; any other name must match an enum member exactly, or
    /// Enum.Parse throws ArgumentException.
    /// </summary>
    public static KeyCode keyCodeFromString(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            return KeyCode.None;
        }

        return (KeyCode)Enum.Parse(typeof(KeyCode), str);
    }

    public static string stringFromKeyCode(KeyCode keyCode)
    {
        return keyCode.ToString();
    }

    /// <summary>
    /// Unlisted text, including "Normal", keeps default(FontStyle), which is Normal.
    /// </summary>
    public static FontStyle fontStyleFromString(string str)
    {
        FontStyle result = default;
        switch (str)
        {
            case "Bold":
                result = FontStyle.Bold;
                break;
            case "BoldAndItalic":
                result = FontStyle.BoldAndItalic;
                break;
            case "Italic":
                result = FontStyle.Italic;
                break;
        }

        return result;
    }

    public static string stringFromFontStyle(FontStyle fontStyle)
    {
        return fontStyle switch
        {
            FontStyle.Bold => "Bold",
            FontStyle.BoldAndItalic => "BoldAndItalic",
            FontStyle.Italic => "Italic",
            _ => "Normal",
        };
    }

    /// <summary>
    /// Unlisted text keeps default(TextAnchor), which is UpperLeft, the same value
    /// stringFromTextAnchor writes for unknown anchors.
    /// </summary>
    public static TextAnchor textAnchorFromString(string str)
    {
        TextAnchor result = default;
        switch (str)
        {
            case "LowerCenter":
                result = TextAnchor.LowerCenter;
                break;
            case "LowerLeft":
                result = TextAnchor.LowerLeft;
                break;
            case "UpperLeft":
                result = TextAnchor.UpperLeft;
                break;
            case "LowerRight":
                result = TextAnchor.LowerRight;
                break;
            case "UpperRight":
                result = TextAnchor.UpperRight;
                break;
            case "UpperCenter":
                result = TextAnchor.UpperCenter;
                break;
            case "MiddleCenter":
                result = TextAnchor.MiddleCenter;
                break;
            case "MiddleLeft":
                result = TextAnchor.MiddleLeft;
                break;
            case "MiddleRight":
                result = TextAnchor.MiddleRight;
                break;
        }

        return result;
    }

    public static string stringFromTextAnchor(TextAnchor textAnchor)
    {
        return textAnchor switch
        {
            TextAnchor.LowerCenter => "LowerCenter",
            TextAnchor.LowerLeft => "LowerLeft",
            TextAnchor.UpperLeft => "UpperLeft",
            TextAnchor.LowerRight => "LowerRight",
            TextAnchor.UpperRight => "UpperRight",
            TextAnchor.UpperCenter => "UpperCenter",
            TextAnchor.MiddleCenter => "MiddleCenter",
            TextAnchor.MiddleLeft => "MiddleLeft",
            TextAnchor.MiddleRight => "MiddleRight",
            _ => "UpperLeft",
        };
    }

    /// <summary>
    /// Unlisted text, including "Left", keeps default(TextAlignment), which is Left.
    /// </summary>
    public static TextAlignment textAlignmentFromString(string str)
    {
        TextAlignment result = default;
        switch (str)
        {
            case "Center":
                result = TextAlignment.Center;
                break;
            case "Right":
                result = TextAlignment.Right;
                break;
        }

        return result;
    }

    public static string stringFromTextAlignment(TextAlignment textAlignment)
    {
        return textAlignment switch
        {
            TextAlignment.Center => "Center",
            TextAlignment.Right => "Right",
            _ => "Left",
        };
    }

    public static string stringFromColor(Color color)
    {
        return StringUtils.toHex(color);
    }

    public static Color colorFromString(string hex)
    {
        return StringUtils.fromHex(hex);
    }

    /// <summary>
    /// Splits on commas without trimming, so "1,2,3" gives [1, 2, 3] and an empty string gives one
    /// element parsed from "".
    /// </summary>
    public static int[] intArrayFromString(string arrayDecription)
    {
        var array = arrayDecription.Split(',');
        var array2 = new int[array.Length];
        for (var i = 0; i < array.Length; i++)
        {
            array2[i] = NIMathUtils.ParseToInt(array[i]);
        }

        return array2;
    }

    public static float[] floatArrayFromString(string arrayDecription)
    {
        var array = arrayDecription.Split(',');
        var array2 = new float[array.Length];
        for (var i = 0; i < array.Length; i++)
        {
            array2[i] = NIMathUtils.ParseToFloat(array[i]);
        }

        return array2;
    }

    /// <summary>
    /// Inverse of the two readers above: each element's ToString joined by commas, so [1, 2]
    /// becomes "1,2".
    /// </summary>
    public static string stringFromArray<TValue>(TValue[] array)
    {
        var array2 = new string[array.Length];
        for (var i = 0; i < array2.Length; i++)
        {
            array2[i] = array[i].ToString();
        }

        return string.Join(",", array2);
    }

    /// <summary>
    /// Each ';' piece is handled in order; an empty piece, such as the one after a trailing
    /// semicolon, contains no operator and adds nothing.
    /// </summary>
    public static void createExpressionsAndVariablesFromString(string variablesString, IndexedList<CalcVarOperation> expressions, System.Collections.Generic.List<CalcVarBase> variables)
    {
        string[] array = variablesString.Split(';');
        foreach (string expression in array)
        {
            processOperation(expression, expressions, variables);
        }
    }

    /// <summary>
    /// The order of the tests decides the operator. '+' wins over everything, and '-' counts only
    /// when there is no '=', so "x=-3" is an assignment whose right side is -3. '*' is checked
    /// last, so "a*b+c" is treated as an addition.
    /// </summary>
    private static void processOperation(string expression, IndexedList<CalcVarOperation> expressions, System.Collections.Generic.List<CalcVarBase> variables)
    {
        if (expression.Contains("+"))
        {
            process(expression, '+', CalcVarExpressionCreator.createAddOperation, expressions, variables);
        }
        else if (expression.Contains("-") && !expression.Contains("="))
        {
            process(expression, '-', CalcVarExpressionCreator.createMinusOperation, expressions, variables);
        }
        else if (expression.Contains("="))
        {
            process(expression, '=', CalcVarExpressionCreator.createAssignmentOperation, expressions, variables);
        }
        else if (expression.Contains("*"))
        {
            process(expression, '*', CalcVarExpressionCreator.createMulOperation, expressions, variables);
        }
    }

    /// <summary>
    /// Only the first two pieces of the split are used. For "x+2" the name is x, src is built from
    /// "2" and dest is the same object.
    /// </summary>
    private static void process(string expression, char op, CalcVarExpressionCreator.OPDelegate opDelegate, IndexedList<CalcVarOperation> expressions, System.Collections.Generic.List<CalcVarBase> variables)
    {
        ni.game.logic.LogicManager manager = global::Application.Game2.MainLogic;
        var temp = expression.Split(op);
        var varName = Str.create(temp[0]);
        CalcVarBase src, dest;
        // A leading $ names an existing variable of the main logic. dest becomes a new float
        // variable starting at that variable's current value. A rule is registered with src as
        // input and dest as target, and its calc function returns src's current value as a float.
        if (temp[1].StartsWith("$"))
        {
            src = global::Application.Game2.MainLogic.getVariable(Str.create(temp[1].Substring(1)));
            dest = new CalcVarFloat(varName, TypeConvert.asFloat(src.getValue()), 0f, "");
            manager.addRule(ni.game.logic.SystemStrings.str_rule, new[] { src }, dest).
                delegateCalcFunction = () => TypeConvert.asFloat(src.getValue());
        }
        else
        {
            src = CalcVarBase.createFromStringValue(varName, temp[1]);
            // For subtraction dest is built from the negated text, so "x-2" gives dest from "-2"
            // while src and the operation keep 2.
            if (op == '-')
            {
                dest = CalcVarBase.createFromStringValue(varName, op + temp[1]);
            }
            else
            {
                dest = src;
            }
        }
        // The operation combines a fresh result variable starting at 0 with the manager's variable
        // named on the left and src. It is wrapped in a Set that targets that same named variable.
        var result = CalcVarBase.createFromStringValue(ni.game.logic.SystemStrings.str_result, "0");
        var expressionOP = opDelegate(result, new VariableExpression(manager.getVariable(Str.create(temp[0]))), new VariableExpression(src));
        expressions.b(new CalcVarOperation.Set(manager.getVariable(Str.create(temp[0])), expressionOP));
        // dest is appended for every expression, assignments included.
        variables.Add(dest);
    }
}
}
