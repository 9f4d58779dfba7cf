/*
 * Lists the substances the addiction code tracks; Antidepressants has no row in Withdrawal's
 * table.
 */
namespace CreatureDiscomforts.Model;

public enum Substance
{
    Caffeine,
    Alcohol,
    Nicotine,
    Codeine,
    SleepingPills,
    Antidepressants,
}
