/*
 * Edits one IParameter in a dialog. The caller sets Id, then Parameter, whose setter fills the
 * controls; Parameters must also be set before OK, since the click handler queries it. The unit
 * combo box's SelectionChanged handler shows only the value controls that unit needs. On OK, the
 * name, flag, kind, unit and comments are copied back. The value controls are then turned into one
 * JSON parameter text, ParametersManager parses it, and only its Value is stored. OkButtonPressed
 * is true only after that path and false after Cancel.
 */
using GalvoTro.WPF.Core.Controls.BorderlessWindow;
using Parameters.Interface;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using ParametersManager = Parameters.ParametersManager;
using ExtensionMethods;
using CommonData.EnumTypes;

namespace ParametersTool;

public partial class ParameterWindow : BorderlessWindow
{
    public List<IParameter> Parameters { get; set; }
    /// <summary>
    /// The order is relied on: index 0 is "true" throughout. The setter maps true to index 0.
    /// ButtonOK_Click turns both the bool index and the blink index back into text through this
    /// list. A new list is built on each get.
    /// </summary>
    public List<string> BooleanSelection
    {
        get => new List<string>() { "true", "false" };
    }

    /// <summary>
    /// Index 0 "Blink" pairs with a true preset and index 1 "Fixed" with false. OK therefore writes
    /// Blink as "true" and Fixed as "false".
    /// </summary>
    public List<string> BlinkSelection
    {
        get => new List<string>() { "Blink", "Fixed" };
    }


    public int Id { get; set; }
    public bool OkButtonPressed { get; set; }

    /// <summary>
    /// Setting this fills every control from the parameter. Id must already be set because it is
    /// shown here, and Name must not be null because its length places the caret.
    /// </summary>
    public IParameter Parameter
    {
        get => _parameter;
        set
        {
            _parameter = value;
            TextBlockId.Text = Id.ToString();
            TextBoxName.Text = _parameter.Name;
            TextBoxName.SelectionStart = _parameter.Name.Length;
            CheckBoxIsValitated.IsChecked = _parameter.IsAdjusted;
            ComboBoxKind.Text = _parameter.Kind.ToString();

            // With a null value the value controls keep what they held before; only the name,
            // flag, kind, unit and comments are refreshed.
            if (_parameter.Value != null)
            {
                TextBoxValue.Text = _parameter.Value.ToString();
                if (_parameter.Unit is Unit.Position or Unit.PositionMicroStep)
                {
                    // The three components go into the X, Y and Z boxes. Focus and caret are put
                    // at the end of X so typing continues there.
                    var positions = _parameter.GetValue().GetPositions();
                    TextBlockX.Text = "X";
                    TextBlockY.Text = "Y";
                    TextBlockZ.Text = "Z";
                    TextBoxXValue.Text = positions.pos.ToString();
                    TextBoxYValue.Text = positions.pos2.ToString();
                    TextBoxZValue.Text = positions.pos3.ToString();
                    TextBoxXValue.Focus();
                    TextBoxXValue.CaretIndex = TextBoxXValue.Text.Length;
                }
                else if (_parameter.Unit == Unit.Color)
                {
                    // color fills the first RGB triple and colorMinus the second, each read at
                    // indexes 0 to 2. preset true selects index 0 (Blink), false selects Fixed.
                    var colors = _parameter.GetValue().GetColors();
                    TextBlockX.Text = "R1";
                    TextBlockY.Text = "G1";
                    TextBlockZ.Text = "B1";
                    TextBoxXValue.Text = colors.color[0].ToString();
                    TextBoxYValue.Text = colors.color[1].ToString();
                    TextBoxZValue.Text = colors.color[2].ToString();
                    TextBoxR2Value.Text = colors.colorMinus[0].ToString();
                    TextBoxG2Value.Text = colors.colorMinus[1].ToString();
                    TextBoxB2Value.Text = colors.colorMinus[2].ToString();
                    TextBoxDelay1Value.Text = colors.exposureTime.ToString();
                    TextBoxDelay2Value.Text = colors.delayAfter.ToString();
                    BlinkBoxValue.SelectedIndex = colors.preset ? 0 : 1;
                    TextBoxXValue.Focus();
                    TextBoxXValue.CaretIndex = TextBoxXValue.Text.Length;
                }
                else if (_parameter.Unit == Unit.Bool)
                {
                    // A bool value may be held as the JSON string "true" or "false" or as a JSON
                    // boolean. Both end as index 0 for true and 1 for false. bool.Parse throws on
                    // any other string.
                    if (_parameter.GetValue().ValueKind == JsonValueKind.String)
                    {
                        BoolBoxValue.SelectedIndex = bool.Parse(_parameter.GetValue().GetString()) ? 0 : 1;
                    }
                    else
                    {
                        BoolBoxValue.SelectedIndex = _parameter.GetValue().GetBoolean() ? 0 : 1;
                    }
                }
                else
                {
                    TextBoxValue.Focus();
                    TextBoxValue.CaretIndex = TextBoxValue.Text.Length;
                }
            }

            ComboBoxUnit.Text = _parameter.Unit.ToString();
            TextBoxComments.Text = _parameter.Comments;
        }
    }

    /// <summary>
    /// Both lists are filled in the order Enum.GetValues returns, which is sorted by numeric value.
    /// A combo box index is therefore the position of a value in that order.
    /// </summary>
    public List<ParameterKind> Kinds = new();
    public List<Unit> Units = new();
    IParameter _parameter;

    /// <summary>
    /// Fills and binds the kind and unit lists and picks default selections. The R2/G2/B2 labels
    /// are set once here because the unit handler only changes their visibility, never their text.
    /// </summary>
    public ParameterWindow()
    {
        InitializeComponent();
        OkButtonPressed = false;

        foreach (ParameterKind kind in Enum.GetValues(typeof(ParameterKind)))
        {
            Kinds.Add(kind);
        }

        foreach (Unit unit in Enum.GetValues(typeof(Unit)))
        {
            Units.Add(unit);
        }

        ComboBoxKind.ItemsSource = Kinds;
        ComboBoxKind.SelectedIndex = 1;

        ComboBoxUnit.ItemsSource = Units;
        ComboBoxUnit.SelectedIndex = 0;

        BoolBoxValue.ItemsSource = BooleanSelection;
        BoolBoxValue.SelectedIndex = 0;

        BlinkBoxValue.ItemsSource = BlinkSelection;
        BlinkBoxValue.SelectedIndex = 0;

        TextBlockR2.Text = "R2";
        TextBlockG2.Text = "G2";
        TextBlockB2.Text = "B2";
    }

    /// <summary>
    /// The name is checked first. Then the simple fields are copied and a whole parameter text is
    /// built, so that ParametersManager.GetParameterFrom produces the typed Value.
    /// </summary>
    private void ButtonOK_Click(object sender, RoutedEventArgs e)
    {
        var namingConflict = this.Parameters.FirstOrDefault(p => p.Name.Trim().Equals(TextBoxName.Text.Trim(), StringComparison.OrdinalIgnoreCase));

        // A name needs at least one dot: "Laser.Power" splits into 2 parts and passes, while
        // "Power" gives 1 and is rejected. Nothing has been copied into Parameter yet, so a
        // rejected name leaves it untouched.
        if (TextBoxName.Text.Trim().Split('.').Length < 2)
        {
            MessageBox.Show("Invalid parameter name!");
            TextBoxName.Focus();
            return;
        }

        Parameter.Name = TextBoxName.Text.Trim();
        Parameter.IsAdjusted = CheckBoxIsValitated.IsChecked.Value;
        // Both casts need a selected item; the constructor selects one in each combo box.
        Parameter.Kind = (ParameterKind)ComboBoxKind.SelectedItem;
        Parameter.Unit = (Unit)ComboBoxUnit.SelectedItem;
        Parameter.Comments = TextBoxComments.Text;

        // The text stops right after "Value":. Each branch below appends exactly one JSON value
        // and the closing brace.
        var parameter = @"{""Id"":0,""Name"":""Parameter.Name"",""Kind"":0,""IsValidated"":false,""Unit"":0,""Comments"":""Temporary parameter"",""Value"":";

        // The branch is chosen by the unit's list index, not by the Unit value, so these indexes
        // depend on the enum's value order. For example, X "10", Y "20" and Z "5" are appended as
        // the JSON string "10;20;5".
        if (ComboBoxUnit.SelectedIndex is 18 or 20)
        {
            parameter += JsonSerializer.Serialize($"{TextBoxXValue.Text};{TextBoxYValue.Text};{TextBoxZValue.Text}") + @"}";
        }
        else if (ComboBoxUnit.SelectedIndex == 25)
        {
            // Nine fields are joined by semicolons into one JSON string, with the blink index read
            // through BooleanSelection. For example, 255, 0, 0, 0, 0, 0, 100, 50 and Blink give
            // "255;0;0;0;0;0;100;50;true".
            parameter += JsonSerializer.Serialize($"{TextBoxXValue.Text};" +
                $"{TextBoxYValue.Text};" +
                $"{TextBoxZValue.Text};" +
                $"{TextBoxR2Value.Text};" +
                $"{TextBoxG2Value.Text};" +
                $"{TextBoxB2Value.Text};" +
                $"{TextBoxDelay1Value.Text};" +
                $"{TextBoxDelay2Value.Text};" +
                $"{BooleanSelection[BlinkBoxValue.SelectedIndex]}") + @"}";
        }
        else if (ComboBoxUnit.SelectedIndex == 21)
        {
            // This is written without quotes, so the result is a JSON boolean, e.g.
            // ..."Value":true}.
            parameter += $"{BooleanSelection[BoolBoxValue.SelectedIndex]}" + @"}";
        }
        else
        {
            var value = TextBoxValue.Text;

            // Text accepted as a number goes in unquoted as a JSON number. Anything else goes in as
            // a JSON string, with quotes and backslashes escaped.
            if (ConvertToNumber(ref value))
            {
                // ConvertToNumber may have rewritten value. For example, "3,5" is appended here as
                // 3.5, while "abc" goes through the else branch as "abc".
                parameter += value + @"}";
            }
            else
            {
                parameter += JsonSerializer.Serialize(value) + @"}";
            }
        }

        // Only Value is taken from the parsed parameter. The name, flag, kind, unit and comments
        // were already set from the controls above.
        var newParameter = ParametersManager.GetParameterFrom(parameter);
        Parameter.Value = newParameter.Value;

        // This flag is set only here, after Value has been stored, so a true flag means every
        // field was written back.
        OkButtonPressed = true;
        Close();
    }

    private void ButtonCancel_Click(object sender, RoutedEventArgs e)
    {
        OkButtonPressed = false;
        Close();
    }

    /// <summary>
    /// Each branch sets the visibility of every value control, so nothing stays visible from the
    /// previous unit. Hidden, unlike Collapsed, keeps the layout space. The X label text is
    /// switched between X and R1, and the same happens for Y/G1 and Z/B1.
    /// </summary>
    private void ComboBoxUnit_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        if ((Unit)ComboBoxUnit.SelectedValue is Unit.Position or Unit.PositionMicroStep)
        {
            TextBoxValue.Visibility = Visibility.Hidden;

            TextBlockX.Visibility = Visibility.Visible;
            TextBlockX.Text = "X";
            TextBoxXValue.Visibility = Visibility.Visible;

            TextBlockY.Visibility = Visibility.Visible;
            TextBlockY.Text = "Y";
            TextBoxYValue.Visibility = Visibility.Visible;
            TextBlockYUnit.Visibility = Visibility.Visible;

            TextBlockZ.Visibility = Visibility.Visible;
            TextBlockZ.Text = "Z";
            TextBoxZValue.Visibility = Visibility.Visible;
            TextBlockZUnit.Visibility = Visibility.Visible;

            TextBlockR2.Visibility = Visibility.Hidden;
            TextBoxR2Value.Visibility = Visibility.Hidden;

            TextBlockG2.Visibility = Visibility.Hidden;
            TextBoxG2Value.Visibility = Visibility.Hidden;
            TextBlockB2.Visibility = Visibility.Hidden;
            TextBoxB2Value.Visibility = Visibility.Hidden;
            TextBlockDelay1.Visibility = Visibility.Hidden;
            TextBoxDelay1Value.Visibility = Visibility.Hidden;
            TextBlockDelay2.Visibility = Visibility.Hidden;
            TextBoxDelay2Value.Visibility = Visibility.Hidden;
            BoolBoxValue.Visibility = Visibility.Hidden;
            BlinkBoxValue.Visibility = Visibility.Hidden;
        }
        else if ((Unit)ComboBoxUnit.SelectedValue == Unit.Color)
        {
            TextBoxValue.Visibility = Visibility.Hidden;

            TextBlockX.Visibility = Visibility.Visible;
            TextBlockX.Text = "R1";
            TextBoxXValue.Visibility = Visibility.Visible;

            TextBlockY.Visibility = Visibility.Visible;
            TextBlockY.Text = "G1";
            TextBoxYValue.Visibility = Visibility.Visible;
            TextBlockYUnit.Visibility = Visibility.Visible;

            TextBlockZ.Visibility = Visibility.Visible;
            TextBlockZ.Text = "B1";
            TextBoxZValue.Visibility = Visibility.Visible;
            TextBlockZUnit.Visibility = Visibility.Visible;

            TextBlockR2.Visibility = Visibility.Visible;
            TextBoxR2Value.Visibility = Visibility.Visible;

            TextBlockG2.Visibility = Visibility.Visible;
            TextBoxG2Value.Visibility = Visibility.Visible;
            TextBlockB2.Visibility = Visibility.Visible;
            TextBoxB2Value.Visibility = Visibility.Visible;
            TextBlockDelay1.Visibility = Visibility.Visible;
            TextBoxDelay1Value.Visibility = Visibility.Visible;
            TextBlockDelay2.Visibility = Visibility.Visible;
            TextBoxDelay2Value.Visibility = Visibility.Visible;
            BoolBoxValue.Visibility = Visibility.Hidden;
            BlinkBoxValue.Visibility = Visibility.Visible;

        }
        else if ((Unit)ComboBoxUnit.SelectedValue == Unit.Bool)
        {
            TextBoxValue.Visibility = Visibility.Hidden;

            TextBlockX.Visibility = Visibility.Hidden;
            TextBoxXValue.Visibility = Visibility.Hidden;

            TextBlockY.Visibility = Visibility.Hidden;
            TextBoxYValue.Visibility = Visibility.Hidden;
            TextBlockYUnit.Visibility = Visibility.Hidden;

            TextBlockZ.Visibility = Visibility.Hidden;
            TextBoxZValue.Visibility = Visibility.Hidden;
            TextBlockZUnit.Visibility = Visibility.Hidden;

            TextBlockR2.Visibility = Visibility.Hidden;
            TextBoxR2Value.Visibility = Visibility.Hidden;

            TextBlockG2.Visibility = Visibility.Hidden;
            TextBoxG2Value.Visibility = Visibility.Hidden;
            TextBlockB2.Visibility = Visibility.Hidden;
            TextBoxB2Value.Visibility = Visibility.Hidden;
            TextBlockDelay1.Visibility = Visibility.Hidden;
            TextBoxDelay1Value.Visibility = Visibility.Hidden;
            TextBlockDelay2.Visibility = Visibility.Hidden;
            TextBoxDelay2Value.Visibility = Visibility.Hidden;
            BoolBoxValue.Visibility = Visibility.Visible;
            BlinkBoxValue.Visibility = Visibility.Hidden;
        }
        else
        {
            TextBoxValue.Visibility = Visibility.Visible;

            TextBlockX.Visibility = Visibility.Hidden;
            TextBoxXValue.Visibility = Visibility.Hidden;

            TextBlockY.Visibility = Visibility.Hidden;
            TextBoxYValue.Visibility = Visibility.Hidden;
            TextBlockYUnit.Visibility = Visibility.Hidden;

            TextBlockZ.Visibility = Visibility.Hidden;
            TextBoxZValue.Visibility = Visibility.Hidden;
            TextBlockZUnit.Visibility = Visibility.Hidden;

            TextBlockR2.Visibility = Visibility.Hidden;
            TextBoxR2Value.Visibility = Visibility.Hidden;

            TextBlockG2.Visibility = Visibility.Hidden;
            TextBoxG2Value.Visibility = Visibility.Hidden;
            TextBlockB2.Visibility = Visibility.Hidden;
            TextBoxB2Value.Visibility = Visibility.Hidden;
            TextBlockDelay1.Visibility = Visibility.Hidden;
            TextBoxDelay1Value.Visibility = Visibility.Hidden;
            TextBlockDelay2.Visibility = Visibility.Hidden;
            TextBoxDelay2Value.Visibility = Visibility.Hidden;
            BoolBoxValue.Visibility = Visibility.Hidden;
            BlinkBoxValue.Visibility = Visibility.Hidden;
        }
        // All three unit labels get the unit's representation text, even when they are hidden.
        TextBlockXUnit.Text = ((Unit)ComboBoxUnit.SelectedValue).ToRepresentation();
        TextBlockYUnit.Text = ((Unit)ComboBoxUnit.SelectedValue).ToRepresentation();
        TextBlockZUnit.Text = ((Unit)ComboBoxUnit.SelectedValue).ToRepresentation();

    }

    // A JSON number, with the white space JSON allows around a value.
    static readonly Regex JsonNumber = new(@"\A[ \t\r\n]*-?(0|[1-9][0-9]*)(\.[0-9]+)?([eE][+-]?[0-9]+)?[ \t\r\n]*\z");

    /// <summary>
    /// This uses the current culture for int and the invariant culture for float. If the first two
    /// float tries fail, commas are turned into dots, so "3,5" is returned as "3.5"; text that
    /// still does not parse is returned unchanged. The caller writes a number unquoted, so only
    /// text in JSON number form counts: "+1", ".5", "5.", "007", NaN and Infinity stay text.
    /// </summary>
    static bool ConvertToNumber(ref string value)
    {
        // int.TryParse uses the current culture and allows surrounding white space and a leading
        // sign. The regex then rejects forms such as "+5". For example, "42" passes both and is
        // returned unchanged.
        if (int.TryParse(value, out _) && JsonNumber.IsMatch(value))
            return true;

        // This catches decimals and exponents the int parse refuses: "2.5" and "1e3" both parse
        // and match, so they are written unquoted.
        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && JsonNumber.IsMatch(value))
            return true;

        // The original text is kept because the replacements below overwrite value in place, and
        // it has to be put back if every try fails.
        var original = value;
        // Turning dots into commas was meant to let the invariant parse accept commas as group
        // separators, e.g. "1.000" as 1000, but NumberStyles.Float allows none and a comma is no
        // JSON number, so this try does not succeed.
        value = value.Replace('.', ',');
        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && JsonNumber.IsMatch(value))
            return true;

        // For example, "3,5" fails both tries above, becomes "3.5" here, parses and matches, and
        // so is returned as "3.5". "1.5,2" becomes "1.5.2", which fails.
        value = value.Replace(',', '.');
        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _) && JsonNumber.IsMatch(value))
            return true;

        // The text is restored so the caller serializes it exactly as typed rather than the
        // rewritten form.
        value = original;
        return false;
    }
}
