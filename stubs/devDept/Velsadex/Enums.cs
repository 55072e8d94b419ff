// Stand-in for the devDept library's option enums (devDept.Velsadex): only the members callers name.
namespace devDept.Velsadex
{
    /// <summary>Where an entity takes its colour (or line weight) from.</summary>
    public enum colorMethodType
    {
        byLayer,
        byEntity,
        byParent
    }

    /// <summary>What an entity needs at the next regeneration.</summary>
    public enum regenType
    {
        None,
        RegenAndCompile
    }

    /// <summary>The graphics back end a view asks for; the stand-in draws with none.</summary>
    public enum rendererType
    {
        Native,
        Modern
    }

    /// <summary>The standard view directions.</summary>
    public enum viewType
    {
        Front,
        RightBottomFront
    }

    public enum projectionType
    {
        Perspective,
        Orthographic
    }

    public enum selectionFilterType
    {
        Entity,
        EntireEntity
    }

    /// <summary>The interactive action the mouse drives.</summary>
    public enum actionType
    {
        None,
        SelectVisibleByPick
    }

    public enum mouseButtonsZPR
    {
        None,
        Left,
        Middle,
        Right
    }

    public enum modifierKeys
    {
        None,
        Shift,
        Control,
        Alt
    }

    /// <summary>How a toolbar button is shown.</summary>
    public enum styleType
    {
        PushButton,
        ToggleButton,
        Separator
    }
}
