/*
 * A debug overlay that samples the player's needs, substance levels and ailments about once per
 * real second while it is visible. It turns them into text with a drift rate per game hour and the
 * latest jumps, then caches that text. Tick builds the text and Draw only paints it, so Draw
 * always shows the last sample. Toggle flips visibility and wipes rows, events and timers, so the
 * rates start afresh each time.
 */
using System.Text;
using CreatureDiscomforts.Model;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace CreatureDiscomforts.Effects;

/// <summary>Prints where the needs go, for using while a test is running.</summary>
public static class NeedsOverlay
{
    /// <summary>
    /// In real seconds of unscaled time, so sampling goes on while the game's time scale is zero.
    /// </summary>
    private const float SampleEvery = 1f;

    /// <summary>A value that moves more than this between samples is not drift:
    /// it is the game applying something, and is listed as an event instead of
    /// being folded into the rate.</summary>
    private const float Jump = 0.05f;

    /// <summary>A longer step of game time between samples (a pause, a load, a
    /// skip) is not counted toward the rates.</summary>
    private const float MaxStep = 0.1f;

    /// <summary>
    /// Only this many jump lines are kept; the oldest goes first.
    /// </summary>
    private const int KeepEvents = 4;

    /// <summary>
    /// Tick and Draw both do nothing while this is false.
    /// </summary>
    public static bool Visible;

    private static float _nextSample;
    private static float _lastGameTime = float.NaN;
    private static string _text = "";
    private static GUIStyle? _style;

    /// <summary>
    /// One tracked value. Last is the previous sample, NaN until the first read, and Drift and
    /// Hours sum the small changes and the game time they covered. For example, a Drift of 0.03
    /// over 0.5 h gives a Rate of +0.060 per hour.
    /// </summary>
    private sealed class Row
    {
        public readonly string Name;
        public readonly Func<Human, float> Read;
        public float Last = float.NaN;
        public float Drift;
        public float Hours;
        /// <summary>
        /// Zero until some game time has been counted, which avoids dividing by zero.
        /// </summary>
        public float Rate => Hours > 0f ? Drift / Hours : 0f;

        public Row(string name, Func<Human, float> read)
        {
            Name = name;
            Read = read;
        }
    }

    /// <summary>
    /// Rows are printed in this order. The illness and substance rows ignore the Human and read the
    /// mod's own state.
    /// </summary>
    private static readonly List<Row> Rows = new()
    {
        new Row("food", h => h.nourishment),
        new Row("water", h => h.hydration),
        new Row("energy", h => h.energy),
        new Row("alert", h => h.alertness),
        new Row("rested", h => h.wellRested),
        new Row("hygiene", h => h.hygiene),
        new Row("heat", h => h.heat),
        new Row("bladder", h => h.bladder),
        new Row("wet", h => h.wet),
        new Row("illness", _ => Illness.Level),
        new Row("caffeine", _ => Substances.Level(Substance.Caffeine)),
        new Row("codeine", _ => Substances.Level(Substance.Codeine)),
        new Row("pills", _ => Substances.Level(Substance.SleepingPills)),
        new Row("nicotine", _ => Substances.Level(Substance.Nicotine)),
        new Row("sick", h => h.sick),
        new Row("drunk", h => h.drunk),
        new Row("headache", h => h.headache),
        new Row("starch", h => h.starchAddiction),
        new Row("numb", h => h.numb),
        new Row("poisoned", h => h.poisoned),
        new Row("blinded", h => h.blinded),
        new Row("bleeding", h => h.bleeding),
        new Row("bruised", h => h.bruised),
        new Row("black eye", h => h.blackEye),
        new Row("broken leg", h => h.brokenLeg),
        new Row("health", h => h.currentHealth),
    };

    /// <summary>The last few jumps since <see cref="Toggle"/> turned this on.</summary>
    private static readonly List<string> Events = new();

    /// <summary>Values worth highlighting whenever they are not zero.</summary>
    private static bool IsEventful(string name) => name switch
    {
        "wet" or "illness" or "blinded" or "bruised" or "sick" or "numb" or "drunk" or "headache"
            or "poisoned" or "bleeding" or "starch" or "black eye" or "broken leg" => true,
        _ => false,
    };

    public static void Tick()
    {
        if (!Visible || Time.unscaledTime < _nextSample) return;
        _nextSample = Time.unscaledTime + SampleEvery;

        // The row readers take a Human, so the player is cast before sampling.
        var human = Player.Instance?.TryCast<Human>();
        var session = SessionData.Instance;
        if (human == null || session == null)
        {
            _text = "no player";
            return;
        }

        float now = session.gameTime;
        // The first sample after Toggle has no earlier time, so gameDt is 0 and the header says
        // paused.
        float gameDt = float.IsNaN(_lastGameTime) ? 0f : now - _lastGameTime;
        _lastGameTime = now;

        var sb = new StringBuilder();
        sb.AppendLine($"<b>me</b>   game {now:F2} h{(gameDt <= 0f ? "  (paused)" : "")}");
        sb.AppendLine("               now     /h");
        foreach (var row in Rows)
        {
            float v = row.Read(human);
            // Only steps of game time above 0 and below MaxStep count, and only once the row has a
            // previous value. For example, 0.50 to 0.58 is a jump of 0.08 and becomes an event,
            // while 0.50 to 0.52 adds to Drift.
            if (gameDt > 0f && gameDt < MaxStep && !float.IsNaN(row.Last))
            {
                float delta = v - row.Last;
                if (Mathf.Abs(delta) > Jump)
                {
                    Events.Add($"{now:F2}h {row.Name} {delta:+0.00;-0.00} -> {v:F2}");
                    if (Events.Count > KeepEvents) Events.RemoveAt(0);
                }
                else
                {
                    row.Drift += delta;
                    row.Hours += gameDt;
                }
            }
            // Last moves on even when the step was not counted, so the next delta covers only the
            // next interval.
            row.Last = v;
            // Rates under 0.0005 per hour show blank, and others always carry a sign.
            string rate = Mathf.Abs(row.Rate) < 0.0005f ? "" : row.Rate.ToString("+0.000;-0.000");
            // The name is padded to 11 characters and the value right-aligned in 7 with three
            // decimals, which lines the columns up under the header.
            string line = $"{row.Name,-11}{v,7:F3}  {rate,7}";
            // Eventful rows are tinted only while their value is non-zero.
            sb.AppendLine(v != 0f && IsEventful(row.Name) ? $"<color=#ffcc66>{line}</color>" : line);
        }
        sb.AppendLine();
        sb.AppendLine("habit     caf  nic  alc  cod  pil");
        sb.AppendLine("  have " + HabitColumns(Addiction.Habit));
        sb.AppendLine("  need " + HabitColumns(Addiction.Withdrawal));
        if (Events.Count > 0)
        {
            sb.AppendLine();
            foreach (string jump in Events) sb.AppendLine($"<color=#aaaaaa>{jump}</color>");
        }
        // One frame between sample and draw; the values don't move that fast.
        _text = sb.ToString();
    }

    private static string HabitColumns(Func<Substance, float> read)
    {
        var sb = new StringBuilder("  ");
        // Each habit value takes 5 characters with two decimals.
        foreach (var s in Addiction.Tracked) sb.Append($"{read(s),5:F2}");
        return sb.ToString();
    }

    public static void Draw()
    {
        if (!Visible) return;
        // The style is built once, on the first draw, because GUI.skin is only usable inside
        // OnGUI.
        if (_style == null)
        {
            _style = new GUIStyle(GUI.skin.label)
            {
                fontSize = 14,
                richText = true,
            };
            // A monospace font, from whichever of these the system has.
            try
            {
                // The system's first available font from the list is used; if this throws, the
                // style keeps the label's font.
                _style.font = Font.CreateDynamicFontFromOSFont(
                    new Il2CppStringArray(new[] { "Consolas", "DejaVu Sans Mono", "Liberation Mono", "Courier New" }),
                    14);
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning($"[me] overlay: no monospace font ({ex.Message})");
            }
        }
        float w = 280f;
        // A 280-wide, 570-tall box sits 10 pixels from the screen's right and top edges, with the
        // label inset inside it.
        var box = new Rect(Screen.width - w - 10f, 10f, w, 570f);
        GUI.Box(box, "");
        GUI.Label(new Rect(box.x + 8f, box.y + 6f, w - 16f, 558f), _text, _style);
    }

    public static void Toggle()
    {
        Visible = !Visible;
        // A zero here makes the next Tick sample at once rather than after a second.
        _nextSample = 0f;
        _lastGameTime = float.NaN;
        Events.Clear();
        foreach (var row in Rows) { row.Last = float.NaN; row.Drift = 0f; row.Hours = 0f; }
        Plugin.Log.LogInfo($"[me] overlay {(Visible ? "on" : "off")}");
    }
}
