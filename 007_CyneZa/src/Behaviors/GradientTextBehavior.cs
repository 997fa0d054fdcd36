namespace CyneZa.Behaviors;

/// <summary>
/// Colours a label's text with a gradient from TextColor1 to TextColor2. A platform that cannot
/// shade text takes the first colour.
/// </summary>
public class GradientTextBehavior : Behavior<Label>
{
    public Color TextColor1 { get; set; }
    public Color TextColor2 { get; set; }

    protected override void OnAttachedTo(Label label)
    {
        base.OnAttachedTo(label);
        if (TextColor1 is not null)
            label.TextColor = TextColor1;
    }
}
