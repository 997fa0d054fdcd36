namespace CyneZa.Behaviors;

/// <summary>
/// Shrinks a label's font from MaxFontSize towards MinFontSize until its text fits in MaxLines
/// lines of the label's width.
/// </summary>
public class AutoFitFontSizeBehavior : Behavior<Label>
{
    public double MaxFontSize { get; set; } = 32;
    public double MinFontSize { get; set; } = 12;
    public int MaxLines { get; set; } = 1;

    protected override void OnAttachedTo(Label label)
    {
        base.OnAttachedTo(label);
        label.FontSize = MaxFontSize;
        label.SizeChanged += OnChanged;
        label.PropertyChanged += OnLabelPropertyChanged;
    }

    protected override void OnDetachingFrom(Label label)
    {
        label.SizeChanged -= OnChanged;
        label.PropertyChanged -= OnLabelPropertyChanged;
        base.OnDetachingFrom(label);
    }

    void OnLabelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == Label.TextProperty.PropertyName)
            OnChanged(sender, EventArgs.Empty);
    }

    void OnChanged(object sender, EventArgs e)
    {
        var label = (Label)sender;
        if (label.Width <= 0 || string.IsNullOrEmpty(label.Text))
            return;

        var fontSize = MaxFontSize;
        while (fontSize > MinFontSize)
        {
            label.FontSize = fontSize;
            var height = label.Measure(label.Width, double.PositiveInfinity).Height;
            // A line is about 1.2 font sizes high.
            if (height <= fontSize * 1.2 * MaxLines)
                break;
            fontSize--;
        }

        label.FontSize = Math.Max(fontSize, MinFontSize);
    }
}
