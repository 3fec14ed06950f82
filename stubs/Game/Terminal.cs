// Stand-in for the game's terminal base (Terminal) shared by the console and the chat: the static command registry
// (ConsoleCommand), the parsed command line (ConsoleEventArgs), running a typed line, and output lines (AddString),
// which go to the window's text and to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public delegate void ConsoleEvent(ConsoleEventArgs args);
    public delegate List<string> ConsoleOptionsFetcher();

    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

    public TMP_Text m_output;
    public int m_maxLines = 20;
    protected readonly List<string> m_chatBuffer = new List<string>();

    public class ConsoleEventArgs
    {
        public readonly string FullLine;
        /// <summary>The line split on spaces, the command at 0.</summary>
        public readonly string[] Args;
        /// <summary>The text after the command name.</summary>
        public readonly string ArgsAll;
        public readonly Terminal Context;

        public ConsoleEventArgs(string line, Terminal context)
        {
            FullLine = line;
            Context = context;
            Args = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int space = line.IndexOf(' ');
            ArgsAll = space < 0 ? "" : line.Substring(space + 1);
        }

        public int Length => Args.Length;
    }

    public class ConsoleCommand
    {
        public readonly string Command;
        public readonly string Description;
        public readonly bool IsCheat;
        public readonly bool IsNetwork;
        public readonly bool OnlyServer;
        public readonly bool IsSecret;
        public readonly bool AllowInDevBuild;
        public readonly bool RemoteCommand;
        private readonly ConsoleEvent action;
        private readonly ConsoleOptionsFetcher optionsFetcher;

        /// <summary>Registers the command under its name, replacing one of the same name.</summary>
        public ConsoleCommand(string command, string description, ConsoleEvent action, bool isCheat = false, bool isNetwork = false,
            bool onlyServer = false, bool isSecret = false, bool allowInDevBuild = false, bool remoteCommand = false,
            ConsoleOptionsFetcher optionsFetcher = null)
        {
            Command = command;
            Description = description;
            this.action = action;
            IsCheat = isCheat;
            IsNetwork = isNetwork;
            OnlyServer = onlyServer;
            IsSecret = isSecret;
            AllowInDevBuild = allowInDevBuild;
            RemoteCommand = remoteCommand;
            this.optionsFetcher = optionsFetcher;
            commands[command] = this;
        }

        public void RunAction(ConsoleEventArgs args) => action(args);

        public List<string> GetTabOptions() => optionsFetcher != null ? optionsFetcher() : null;
    }

    // The game's own commands.
    static Terminal()
    {
        new ConsoleCommand("help", "Lists the commands", args =>
        {
            foreach (ConsoleCommand command in commands.Values)
                if (!command.IsSecret) args.Context.AddString(command.Command + " - " + command.Description);
        });
        new ConsoleCommand("tod", "tod FRACTION: sets the time of day (0 midnight, 0.25 06:00, 0.5 noon)", args =>
        {
            float fraction;
            if (args.Length < 2 || !float.TryParse(args.Args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out fraction))
            {
                args.Context.AddString("usage: tod FRACTION");
                return;
            }
            if (EnvMan.instance == null) return;
            EnvMan.instance.SetTimeOfDay(fraction);
            args.Context.AddString("Time of day set to " + EnvMan.instance.GetDayFraction().ToString("0.###", CultureInfo.InvariantCulture));
        }, true);
        new ConsoleCommand("freefly", "Toggles the free-fly camera", args =>
        {
            if (GameCamera.instance == null) return;
            GameCamera.instance.m_freeFly = !GameCamera.instance.m_freeFly;
            args.Context.AddString("Free fly " + (GameCamera.instance.m_freeFly ? "on" : "off"));
        }, true);
    }

    /// <summary>Runs the command the line starts with; false (and a line saying so) when there is none.</summary>
    public bool TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        var args = new ConsoleEventArgs(text.Trim(), this);
        if (args.Length == 0) return false;
        ConsoleCommand command;
        if (!commands.TryGetValue(args.Args[0], out command))
        {
            if (!silentFail) AddString("Unknown command: " + args.Args[0]);
            return false;
        }
        command.RunAction(args);
        return true;
    }

    public virtual void AddString(string text)
    {
        m_chatBuffer.Add(text);
        while (m_chatBuffer.Count > m_maxLines) m_chatBuffer.RemoveAt(0);
        if (m_output != null) m_output.text = string.Join("\n", m_chatBuffer);
        System.Console.WriteLine(text);
    }
}
