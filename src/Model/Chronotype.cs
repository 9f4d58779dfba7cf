namespace CreatureDiscomforts.Model;

public enum Chronotype
{
    /// <summary>
    /// Only two values.
    /// </summary>
    Lark,
    Owl,
}
