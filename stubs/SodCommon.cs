// Stand-in for the SOD.Common helper library: only the members the plug-in calls. Save-game
// events are raised by the host, strings live in a plain dictionary, and dialogs are plain
// presets kept in a registry the host can read.
using System;
using System.Collections.Generic;
using System.IO;
using SOD.Common.Helpers;
using SOD.Common.Helpers.DialogObjects;

namespace SOD.Common
{
    public static class Lib
    {
        public static readonly SaveGame SaveGame = new();
        public static readonly DdsStrings DdsStrings = new();
        public static readonly GameMessage GameMessage = new();
        public static readonly Dialogs Dialogs = new();
    }
}

namespace SOD.Common.Helpers
{
    public class SaveGameArgs : EventArgs
    {
        /// <summary>The game's own save file.</summary>
        public string FilePath { get; }
        public SaveGameArgs(string filePath) { FilePath = filePath; }
    }

    public class SaveGame
    {
        public event EventHandler<SaveGameArgs> OnBeforeSave, OnAfterLoad, OnBeforeNewGame, OnBeforeDelete;

        /// <summary>A file of the mod's own beside the save, named after the save and the file name.</summary>
        public string GetSaveGameDataPath(SaveGameArgs args, string fileName)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(args.FilePath));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, Path.GetFileNameWithoutExtension(args.FilePath) + "_" + fileName);
        }

        // The host's part: the game saving, loading, starting over and deleting a save.
        public void Save(string filePath) => OnBeforeSave?.Invoke(this, new SaveGameArgs(filePath));
        public void Load(string filePath) => OnAfterLoad?.Invoke(this, new SaveGameArgs(filePath));
        public void NewGame() => OnBeforeNewGame?.Invoke(this, new SaveGameArgs(""));
        public void Delete(string filePath) => OnBeforeDelete?.Invoke(this, new SaveGameArgs(filePath));
    }

    /// <summary>The game's text tables, by dictionary and key.</summary>
    public class DdsStrings
    {
        private readonly Dictionary<(string, string), string> _text = new();
        public void AddOrUpdate(string dictionary, string key, string text) => _text[(dictionary, key)] = text;
        public string Get(string dictionary, string key) => _text.TryGetValue((dictionary, key), out var t) ? t : null;
    }

    /// <summary>Speech shown over the player's head; the host reads what was said.</summary>
    public class GameMessage
    {
        public readonly List<string> Spoken = new();
        public void ShowPlayerSpeech(string message, float duration, bool oncePerInstance = false) => Spoken.Add(message);
    }

    public class Dialogs
    {
        public readonly Dictionary<string, DialogObject> Registered = new();
        public DialogBuilder Builder(string name) => new(name);
    }
}

namespace SOD.Common.Helpers.DialogObjects
{
    /// <summary>What a mod's dialog option decides: whether it shows, succeeds, and what it does.</summary>
    public interface IDialogLogic
    {
        bool IsDialogShown(DialogPreset preset, Citizen saysTo, SideJob jobRef);
        DialogController.ForceSuccess ShouldDialogSucceedOverride(DialogController instance, EvidenceWitness.DialogOption dialog,
            Citizen saysTo, NewNode where, Actor saidBy);
        void OnDialogExecute(DialogController instance, Citizen saysTo, Interactable saysToInteractable, NewNode where,
            Actor saidBy, bool success, NewRoom roomRef, SideJob jobRef);
    }

    public class DialogResponse
    {
        public string BlockId { get; init; }
        public string Text { get; init; }
    }

    public class DialogObject
    {
        public string Name { get; init; }
        public string BlockId { get; init; }
        public IDialogLogic DialogLogic { get; init; }
        public List<DialogResponse> Responses { get; init; }
        public DialogPreset Preset { get; internal set; }
    }

    public class DialogBuilder
    {
        private readonly string _name;
        private string _text;
        private IDialogLogic _logic;
        private readonly List<DialogResponse> _responses = new();
        private Action<DialogPreset> _modify;

        public DialogBuilder(string name) { _name = name; }
        public DialogBuilder SetText(string text) { _text = text; return this; }
        public DialogBuilder SetDialogLogic(IDialogLogic logic) { _logic = logic; return this; }
        public DialogBuilder AddResponse(string text, bool persistent = false, bool triggersCombat = false)
        {
            _responses.Add(new DialogResponse { BlockId = $"{_name}_response{_responses.Count}", Text = text });
            return this;
        }
        public DialogBuilder ModifyDialogOptions(Action<DialogPreset> modify) { _modify += modify; return this; }

        /// <summary>Writes the strings, builds the preset and registers the option.</summary>
        public DialogObject CreateAndRegister()
        {
            var dialog = new DialogObject { Name = _name, BlockId = _name + "_text", DialogLogic = _logic, Responses = _responses };
            Lib.DdsStrings.AddOrUpdate("dds.blocks", dialog.BlockId, _text);
            var preset = new DialogPreset { name = _name, msgID = _name };
            foreach (var r in _responses)
            {
                Lib.DdsStrings.AddOrUpdate("dds.blocks", r.BlockId, r.Text);
                preset.responses.Add(new DialogPreset.DialogResponse { ddsMessageID = r.BlockId });
            }
            _modify?.Invoke(preset);
            dialog.Preset = preset;
            Lib.Dialogs.Registered[_name] = dialog;
            return dialog;
        }
    }
}
