/*
 * Tests the doctor's sprained-ankle options through the dialog registry: helpers resolve an option
 * by name, ask its logic whether it is shown to a citizen, run it as the player would, or read its
 * first response's text. The employer's name and address preset decide whether Doctor.Name or
 * Doctor.SyncName is offered. Each test loads a save with a sprain before asking, and restores
 * anything it adds to shared game state or settings in a finally block.
 */
using CreatureDiscomforts;
using CreatureDiscomforts.Effects;
using SOD.Common;
using SOD.Common.Helpers.DialogObjects;

/// <summary>The doctor's option for a sprained ankle: where it shows, and what choosing it does.</summary>
public class DoctorTests : SaveWorld
{
    /// <summary>A citizen working for an employer at an address of the given preset.</summary>
    private static Citizen Medic(string employer, string addressPreset) => new(IntPtr.Zero)
    {
        name = "Dr Hale",
        job = new Occupation { employer = new Company { name = employer, address = new NewAddress { addressPreset = new AddressPreset { name = addressPreset } } } },
    };

    /// <summary>
    /// Every helper below looks the option up here, so they all use the entry Doctor.Install last
    /// registered.
    /// </summary>
    private static DialogObject Option(string name) => Lib.Dialogs.Registered[name];

    /// <summary>
    /// The option is checked against its own preset with the citizen as the one spoken to.
    /// </summary>
    private static bool Shown(string option, Citizen to) => Option(option).DialogLogic.IsDialogShown(Option(option).Preset, to, null);

    /// <summary>The player chooses the option with the citizen, as the game runs it.</summary>
    private void Choose(string option, Citizen doctor) => DialogController.Instance.ExecuteDialog(
        new EvidenceWitness.DialogOption { preset = Option(option).Preset }, new Interactable { isActor = doctor }, null, Me);

    /// <summary>
    /// Reads the text of the first response's block from the "dds.blocks" table.
    /// </summary>
    private static string Reply(string option) => Lib.DdsStrings.Get("dds.blocks", Option(option).Responses[0].BlockId);

    [Fact]
    public void HospitalDoctorStrapsTheAnkleForTheFee()
    {
        // A sprain lasting until game time 40 gives the option something to treat.
        LoadSaved("""{ "SprainedUntil": 40 }""");
        var doctor = Medic("General Hospital", "HospitalWard");
        // a message the response refers to gets the reply too
        var message = new DDSSaveClasses.DDSMessageSave { id = Option(Doctor.Name).Preset.responses[0].ddsMessageID };
        // The message is put in the game-wide table and removed in finally, so later tests never
        // see it.
        message.blocks.Add(new DDSSaveClasses.DDSBlockCondition { blockID = "hospital_reply" });
        Toolbox.Instance.allDDSMessages[message.id] = message;
        try
        {
            Assert.True(Shown(Doctor.Name, doctor));
            Assert.False(Shown(Doctor.SyncName, doctor));

            Choose(Doctor.Name, doctor);
            Assert.True(Ankle.Strapped);
            // 500 before, less the default fee of 100, leaves 400.
            Assert.Equal(400, GameplayController.Instance.money);
            Assert.Contains("Let me strap it", Reply(Doctor.Name));
            // The message linked to the response yields the same text as the reply.
            Assert.Equal(Reply(Doctor.Name), Lib.DdsStrings.Get("dds.blocks", "hospital_reply"));
            Assert.Contains(Doctor.Name, DialogController.Instance.Executed);
            // strapped: not offered again
            Assert.False(Shown(Doctor.Name, doctor));
        }
        finally { Toolbox.Instance.allDDSMessages.Remove(message.id); }
    }

    [Fact]
    public void NotShownWithoutASprainOrToThePlayer()
    {
        var doctor = Medic("General Hospital", "HospitalWard");
        // No save is loaded yet, so there is no sprain and the option stays hidden.
        Assert.False(Shown(Doctor.Name, doctor));

        LoadSaved("""{ "SprainedUntil": 40 }""");
        // With a sprain loaded, a doctor who is the player is still not offered the option.
        doctor.isPlayer = true;
        Assert.False(Shown(Doctor.Name, doctor));
    }

    [Fact]
    public void ClinicByNameAsksItsOwnFeeAndStrapsNothingWhenShort()
    {
        LoadSaved("""{ "SprainedUntil": 40 }""");
        // A clinic employer at an office address gets the clinic's option, not the hospital one.
        var doctor = Medic("Kinetic Clinic", "Office");
        Assert.True(Shown(Doctor.SyncName, doctor));
        Assert.False(Shown(Doctor.Name, doctor));

        // 150 is below the clinic's default fee of 200, so nothing is charged or strapped.
        GameplayController.Instance.money = 150;
        Choose(Doctor.SyncName, doctor);
        Assert.False(Ankle.Strapped);
        Assert.Equal(150, GameplayController.Instance.money);
        Assert.Contains("200 crows", Reply(Doctor.SyncName));

        GameplayController.Instance.money = 500;
        Choose(Doctor.SyncName, doctor);
        Assert.True(Ankle.Strapped);
        // 500 less the clinic fee of 200 leaves 300.
        Assert.Equal(300, GameplayController.Instance.money);
    }

    [Fact]
    public void NegativeFeeLeavesTheOptionUnregistered()
    {
        // as the loader's start would with that setting; Plugin.Load itself runs once per process
        Lib.Dialogs.Registered.Clear();
        // A negative fee drops only the hospital option; the clinic option has its own fee.
        Plugin.Cfg.DoctorFee.Value = -1;
        try
        {
            Doctor.Install();
            Assert.False(Lib.Dialogs.Registered.ContainsKey(Doctor.Name));
            Assert.True(Lib.Dialogs.Registered.ContainsKey(Doctor.SyncName));
        }
        finally
        {
            // The default is put back and reinstalled, so later tests find both options
            // registered.
            Plugin.Cfg.DoctorFee.Value = 100;
            Doctor.Install();
        }
    }

    [Fact]
    public void TheOptionsArePlacedInBothDialogAddOns()
    {
        // Both add-ons list the two options in the same order, under the Medical tab and the money
        // topic.
        Assert.Equal(new[] { Doctor.Name, Doctor.SyncName }, DialogUIRework.TabbedDialogUI.Tabs["Medical"]);
        Assert.Equal(new[] { Doctor.Name, Doctor.SyncName }, DialogFramework.Topics.Placed["money"]);
        Assert.Equal(DialogFramework.PinPriority.High, DialogFramework.Topics.Pins[Doctor.Name]);
        Assert.Equal(DialogFramework.PinPriority.High, DialogFramework.Topics.Pins[Doctor.SyncName]);
    }
}
