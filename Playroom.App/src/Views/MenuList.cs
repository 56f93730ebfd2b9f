using System.Windows.Controls;
using System.Windows.Input;

namespace Playroom.App.Views;

/// <summary>O intrare de meniu: textul citit și ce face la Enter.</summary>
public sealed record MenuEntry(string Label, Func<Task> Action)
{
    // Elementul listei e citit după ToString.
    public override string ToString() => Label;
}

// Meniu de tastatură: săgețile mută selecția, Enter rulează intrarea aleasă.
public class MenuList : ListBox
{
    /// <summary>
    /// Replaces the entries; the selected index stays when asked and still exists, else the first
    /// entry is selected.
    /// </summary>
    public void SetItems(IReadOnlyList<MenuEntry> entries, bool keepSelection)
    {
        var index = SelectedIndex;
        ItemsSource = entries;
        SelectedIndex = keepSelection && index >= 0 && index < entries.Count ? index : 0;
    }

    /// <summary>Selects the first entry and focuses it, so the screen reader reads it.</summary>
    public void FocusFirst()
    {
        SelectedIndex = 0;
        UpdateLayout();
        (ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem)?.Focus();
    }

    protected override async void OnKeyDown(KeyEventArgs e)
    {
        if (e.Key == Key.Enter && SelectedItem is MenuEntry entry)
        {
            e.Handled = true;
            await entry.Action();
            return;
        }
        base.OnKeyDown(e);
    }
}
