/*
 * Gives a color for any index by cycling through a fixed palette of ten colors.
 */
using System.Windows.Media;

namespace LogExplorer.Resources;

public class FontColors
{
    private readonly Color[] _colors = [Colors.Red, Colors.Orange, Colors.Violet, Colors.Green, Colors.Blue, Colors.Indigo, Colors.DeepPink, Colors.YellowGreen, Colors.Brown, Colors.DarkGreen];

    public Color this[int i]
    {
        get
        {
            // Wraps the index, so 12 gives _colors[2], Violet.
            var index = i % _colors.Length;
            return _colors[index];
        }
    }
}
