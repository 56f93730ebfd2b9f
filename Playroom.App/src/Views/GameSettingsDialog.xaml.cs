/*
 * Builds a settings dialog from a list of numeric fields, with one row per field: a combo box when
 * the field has choices, otherwise a text box. Rows are kept in _rows. Each row's visibility is
 * recomputed from the current values whenever a combo selection changes or a text box loses focus,
 * so fields can depend on one another. Confirm validates only the visible rows, copies the results
 * into Values and sets DialogResult to true. Hidden rows keep their starting value.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using Playroom.App.Speech;

namespace Playroom.App.Views;

// Un câmp numeric al dialogului de setări. Choices = alegeri dintr-o listă;
// ShowWhen = condiția după care câmpul e afișat.

public sealed record SettingsField(
    string Key,
    string Label,
    int Value,
    int Min,
    int Max,
    IReadOnlyList<(int Value, string Label)>? Choices = null,
    Func<IReadOnlyDictionary<string, int>, bool>? ShowWhen = null);

// Un rând per câmp, confirmare validată. Câmpurile ascunse (ShowWhen) păstrează valoarea veche.
public partial class GameSettingsDialog : Window
{
    /// <summary>
    /// Each entry has exactly one of Box or Combo set, and Row is the panel whose visibility
    /// ShowWhen controls.
    /// </summary>
    private readonly List<(SettingsField Field, TextBox? Box, ComboBox? Combo, StackPanel Row)> _rows = new();

    // Valorile confirmate, pe chei.
    public Dictionary<string, int> Values { get; } = new();

    public GameSettingsDialog(IReadOnlyList<SettingsField> fields, string? title = null,
        string? description = null, string? confirmLabel = null)
    {
        InitializeComponent();
        if (title is not null) { Title = title; HeadingText.Text = title; }
        if (description is not null) DescriptionText.Text = description;
        if (confirmLabel is not null) ConfirmButton.Content = confirmLabel;

        foreach (var f in fields)
        {
            var row = new StackPanel();
            row.Children.Add(new QuietTextBlock { Text = f.Label, Margin = new Thickness(0, 0, 0, 2) });
            if (f.Choices is { Count: > 0 })
            {
                // Alegere dintr-o listă.
                var combo = new ComboBox { Padding = new Thickness(4), Margin = new Thickness(0, 0, 0, 12) };
                foreach (var (value, choiceLabel) in f.Choices)
                    combo.Items.Add(new ComboBoxItem { Content = choiceLabel, Tag = value });
                // FindIndex returns -1 when the starting value is not among the choices, and Max
                // turns that into the first choice. For example, Value 7 with choices 1, 2 and 3
                // selects 1.
                combo.SelectedIndex = Math.Max(0, f.Choices.ToList().FindIndex(c => c.Value == f.Value));
                AutomationProperties.SetName(combo, f.Label);
                combo.SelectionChanged += (_, _) => ApplyVisibility();
                row.Children.Add(combo);
                FieldsPanel.Children.Add(row);
                _rows.Add((f, null, combo, row));
            }
            else
            {
                var box = new TextBox { Text = f.Value.ToString(), Padding = new Thickness(4), Margin = new Thickness(0, 0, 0, 12) };
                AutomationProperties.SetName(box, f.Label);
                box.GotKeyboardFocus += (s, _) => { var t = (TextBox)s; t.CaretIndex = t.Text.Length; };
                box.LostFocus += (_, _) => ApplyVisibility();
                row.Children.Add(box);
                FieldsPanel.Children.Add(row);
                _rows.Add((f, box, null, row));
            }
        }
        // Runs once after all rows exist, so every ShowWhen sees a value for every field.
        ApplyVisibility();

        ConfirmButton.Click += (_, _) => TryConfirm();
        Loaded += (_, _) =>
        {
            // Primul câmp vizibil primește focusul.
            var first = _rows.FirstOrDefault(r => r.Row.Visibility == Visibility.Visible);
            // When no row is visible, nothing receives focus.
            if (first.Row is null) { }
            else if (first.Box is not null) { first.Box.Focus(); first.Box.CaretIndex = first.Box.Text.Length; }
            else first.Combo!.Focus();
        };
    }

    /// <summary>
    /// Text that does not parse, and a combo with no selection, fall back to the field's starting
    /// value. Out-of-range numbers are passed through unchecked, so ShowWhen always gets every key.
    /// </summary>
    private Dictionary<string, int> CurrentValues()
    {
        var vals = new Dictionary<string, int>();
        foreach (var (field, box, combo, _) in _rows)
        {
            if (combo is not null && combo.SelectedItem is ComboBoxItem item)
                vals[field.Key] = (int)item.Tag!;
            else if (box is not null && int.TryParse(box.Text?.Trim(), out var parsed))
                vals[field.Key] = parsed;
            else
                vals[field.Key] = field.Value;
        }
        return vals;
    }

    private void ApplyVisibility()
    {
        var vals = CurrentValues();
        foreach (var (field, _, _, row) in _rows)
            row.Visibility = field.ShowWhen is null || field.ShowWhen(vals)
                ? Visibility.Visible : Visibility.Collapsed;
    }

    private void TryConfirm()
    {
        var collected = new Dictionary<string, int>();
        foreach (var (field, box, combo, row) in _rows)
        {
            // Hidden rows are not validated and report the field's starting value, even if the
            // user edited them before they were hidden.
            if (row.Visibility != Visibility.Visible)
            {
                collected[field.Key] = field.Value;
                continue;
            }
            if (combo is not null)
                collected[field.Key] = (int)((ComboBoxItem)combo.SelectedItem).Tag!;
            else if (int.TryParse(box!.Text?.Trim(), out var value) && value >= field.Min && value <= field.Max)
                collected[field.Key] = value;
            else
            {
                // Mesajul folosește denumirea câmpului, nu cheia.
                var msg = Loc.Pick(
                    $"„{field.Label}” trebuie să fie un număr între {field.Min} și {field.Max}.",
                    $"\"{field.Label}\" must be a number between {field.Min} and {field.Max}.");
                ErrorText.Text = msg;
                box.Focus();
                SpeechEngine.Say(msg, true);
                // Stops at the first invalid field and leaves Values unchanged.
                return;
            }
        }
        // Values is replaced only after every visible field has passed, so a failed confirm never
        // leaves it half-filled.
        Values.Clear();
        foreach (var kv in collected) Values[kv.Key] = kv.Value;
        DialogResult = true;
    }
}
