// The short host that does Unity's part: builds the Menu and Game scenes in code, as the inspector
// would hold them, runs frames, delivers taps to the buttons' handlers and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Host plays Unity's part: it registers the two scene builders, keeps the map from each button to
/// its tap handler, and runs Engine frames after every command, so timers, coroutines and Update
/// run between taps.
/// </summary>
public static class Host
{
    /// <summary>
    /// Tap fills this while a scene is built, and BuildMenu and BuildGame clear it first, so only
    /// the loaded scene's buttons can be pressed; keys are Button instances, so buttons sharing a
    /// name keep separate handlers.
    /// </summary>
    static readonly Dictionary<Button, Action> taps = new Dictionary<Button, Action>();

    /// <summary>
    /// Options: --screen WIDTHxHEIGHT and --prefs FILE. Commands, one a line: a button's name
    /// presses it, "wait S" runs S seconds of frames.
    /// </summary>
    public static void Main(string[] args)
    {
        // Arguments are read as option and value pairs; a last option without a value fails the i
        // + 1 < args.Length test, and an unknown option skips its value with it.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--screen")
            {
                // "1080x2160" splits on 'x' into { 1080, 2160 }, width first and height second.
                int[] size = args[i + 1].Split('x').Select(int.Parse).ToArray();
                Screen.currentResolution = new Resolution { width = size[0], height = size[1] };
            }
            else if (args[i] == "--prefs")
            {
                // PlayerPrefs rereads its file on first use after the path changes, so setting it
                // before Open makes the scenes use this file.
                PlayerPrefs.path = args[i + 1];
            }
        }

        Open();
        Console.WriteLine(Show());
        string line;
        // Running is checked before reading, so no further line is read once a handler calls
        // Application.Quit; end of input also ends the loop.
        while (Engine.running && (line = Console.ReadLine()) != null)
        {
            // Invariant culture makes "wait 2.5" mean two and a half seconds in any locale; every
            // other line is a button name, trimmed.
            if (line.StartsWith("wait "))
                Wait(float.Parse(line.Substring(5), CultureInfo.InvariantCulture));
            else
                Press(line.Trim());
            Console.WriteLine(Show());
        }
        // Quit saves PlayerPrefs, so the session's keys reach the file even when input simply runs
        // out.
        Application.Quit();
    }

    //----------Opening the program----------
    public static void Open()
    {
        // LoadScene clears Engine.objects and then calls the registered builder, so a script
        // loading "Game" or "Menu" gets a freshly built scene.
        SceneManager.scenes["Menu"] = BuildMenu;
        SceneManager.scenes["Game"] = BuildGame;
        SceneManager.LoadScene("Menu");
        // This frame runs Start and a first Update for the new behaviours before any tap arrives.
        Engine.Frame();
    }

    //----------Tap on a button----------
    public static void Press(string name)
    {
        // Find returns the first match active in the hierarchy, so a button under a hidden panel
        // counts as not on the screen; an object with that name but no Button also gives null.
        Button button = GameObject.Find(name)?.GetComponent<Button>();
        if (button == null || !taps.ContainsKey(button))
            Console.WriteLine(name + ": no such button on the screen");
        else if (!button.interactable)
            Console.WriteLine(name + ": not interactable");
        else
            Engine.Safely(taps[button]);
        // A frame follows every command, even a rejected one, so each press advances time by
        // 1/targetFrameRate of a second.
        Engine.Frame();
    }

    public static void Wait(float seconds)
    {
        // The frame count is seconds times targetFrameRate: at 30, "wait 0.5" runs 15 frames and
        // "wait 2" runs 60; the loop also stops once Quit clears running.
        for (int i = 0; i < seconds * Application.targetFrameRate && Engine.running; i++)
            Engine.Frame();
    }

    //----------The screen----------
    public static string Show()
    {
        // A new RectTransform holds the default position and size to compare against.
        RectTransform start = new RectTransform();
        var lines = new List<string> { $"-- {Engine.time:0.0} s --" };
        // Objects come in creation order, parents before children, so two spaces per ancestor draw
        // the tree; inactive objects and everything under them are left out.
        foreach (GameObject o in Engine.objects.Where(o => o.activeInHierarchy))
        {
            string line = o.name;
            for (GameObject p = o.parent; p != null; p = p.parent)
                line = "  " + line;
            Text text = o.GetComponent<Text>();
            if (text != null)
                line += $" \"{text.text}\"";
            Image image = o.GetComponent<Image>();
            if (image != null)
                line += image.enabled ? $" [{image.sprite?.name}]" : " [hidden]";
            Button button = o.GetComponent<Button>();
            if (button != null)
                line += $" {button.colors.normalColor}" + (button.interactable ? "" : " not interactable");
            AudioSource audio = o.GetComponent<AudioSource>();
            if (audio != null && audio.isPlaying)
                line += " playing " + audio.clip.name;
            RectTransform rect = o.GetComponent<RectTransform>();
            // Every GameObject gets a RectTransform in its constructor, so rect is never null;
            // struct Equals compares field by field, so only moved or resized objects print place
            // and size.
            if (!rect.position.Equals(start.position) || !rect.sizeDelta.Equals(start.sizeDelta))
                line += $" at {rect.position} size {rect.sizeDelta}";
            lines.Add(line);
        }
        return string.Join(Environment.NewLine, lines);
    }

    //----------Menu scene----------
    static void BuildMenu()
    {
        // Cleared first so the buttons of the scene LoadScene just dropped leave the map.
        taps.Clear();
        GameObject menu = new GameObject("Menu");
        MenuControl control = menu.AddComponent<MenuControl>();
        menu.AddComponent<AudioSource>();
        // These fields are filled before any frame runs, so the behaviour's Start already finds
        // them.
        control.audclip = Resources.Load<AudioClip>("Audio/menu");
        control.closedCard = Resources.Load<Sprite>("UI/closedCard");

        control.backgroundPanel = Picture("Background", null, "UI/background").gameObject;
        control.logo = Picture("Logo", null, "UI/logo").gameObject;
        control.buttonsPanel = new GameObject("Buttons");
        // The three buttons sit under the Buttons panel, so deactivating it hides them together.
        Tap("Start", control.buttonsPanel, control.StartPressed);
        Tap("Cards", control.buttonsPanel, control.CardsButtonPressed);
        Tap("Exit", control.buttonsPanel, control.ExitPressed);

        control.cardsBackground = Picture("CardsBackground", null, "UI/cardsBackground").gameObject;
        control.backButton = Tap("Back", null, control.BackButtonPressed);
        control.cardsScrollView = new GameObject("CardsScrollView");
        // Nesting is CardsScrollView, MainScrollView, MainScrollViewContent, so hiding
        // CardsScrollView hides every card.
        GameObject content = new GameObject("MainScrollViewContent", new GameObject("MainScrollView", control.cardsScrollView));
        for (int i = 0; i < 84; i++)
        {
            // Tap registers no handler at first; the next lines replace it with one passing this
            // card, and card is declared inside the loop so each closure keeps its own.
            Image card = Tap("Card" + i, content, null).AddComponent<Image>();
            card.sprite = control.closedCard;
            taps[card.GetComponent<Button>()] = () => control.ShowCard(card);
            control.cards[i] = card;
        }
        new GameObject("Scrollbar Vertical", control.cardsScrollView);

        control.cardPanel = new GameObject("CardPanel");
        control.increasedCard = Picture("IncreasedCard", control.cardPanel, null);
        Tap("Close", control.cardPanel, control.CloseCard);

        // These start hidden, so the first screen shows background, logo and the three buttons,
        // and Find cannot reach them until a script activates them.
        foreach (GameObject hidden in new[] { control.cardsBackground, control.backButton, control.cardsScrollView, control.cardPanel })
            hidden.SetActive(false);
    }

    //----------Game scene----------
    static void BuildGame()
    {
        taps.Clear();
        GameObject game = new GameObject("Game");
        GameControl control = game.AddComponent<GameControl>();
        game.AddComponent<AudioSource>();
        // Read from the program's folder on every build of the Game scene: the first 84 lines
        // become all track titles and the rest solo titles; a missing file makes ReadAllLines
        // throw.
        string[] titles = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "titles.txt"));
        control.allTracksTitles = titles.Take(84).ToArray();
        control.soloTracksTitles = titles.Skip(84).ToArray();
        // rAnswer is green and wAnswer red; the tests compare option colours against them.
        control.rAnswer = new ColorBlock { normalColor = new Color(0, 1, 0) };
        control.wAnswer = new ColorBlock { normalColor = new Color(1, 0, 0) };

        control.backgroundPanel = Picture("Background", null, "UI/background").gameObject;
        control.modeSelectionPanel = new GameObject("SelectMode");
        Tap("Classic", control.modeSelectionPanel, control.ClassicModeButtonPressed);
        Tap("Timed", control.modeSelectionPanel, control.TimeLimitedModeButtonPressed);
        Tap("Solo", control.modeSelectionPanel, control.SoloModeButtonPressed);
        for (int i = 1; i <= 3; i++)
        {
            // tip is declared inside the loop, so Tip1 to Tip3 pass "tip1" to "tip3", not the
            // loop's last value.
            string tip = "tip" + i;
            Tap("Tip" + i, control.modeSelectionPanel, () => control.TipButtonPressed(tip));
        }
        Tap("Rate us", control.modeSelectionPanel, control.RateUsButtonPressed);
        control.backButton = Tap("Back", null, control.BackButtonPressed);

        // The objects of a running mode: hearts only in Classic and Solo, the timer only in Timed.
        GameObject hearts = new GameObject("Hearts");
        for (int i = 0; i < 3; i++)
            control.hitPoints[i] = Picture("Heart" + (i + 1), hearts, "UI/heart");
        control.optionsPanel = new GameObject("Options");
        for (int i = 0; i < 4; i++)
        {
            Button option = Tap("Option" + (i + 1), control.optionsPanel, null).GetComponent<Button>();
            // option is a new variable each pass, so each handler passes its own Button.
            taps[option] = () => control.OptionPressed(option);
            // The button holds no Text itself, so GetComponentInChildren on it finds this label.
            Label("Title", option.gameObject, "");
            control.optionButtons[i] = option;
        }
        control.currentScoreLine = Label("Score", null, "Your score: 0");
        control.timeLine = Label("Time", null, "Time left: 60");
        // Fills frames at whatever length GameControl gives it, frame0, frame1 and on.
        for (int i = 0; i < control.frames.Length; i++)
            control.frames[i] = Resources.Load<Sprite>("UI/Spectrum/frame" + i);
        control.audioSpectrum = Picture("Spectrum", null, "UI/Spectrum/frame0");
        GameObject play = Tap("Play", null, control.PlayButtonPressed);
        // The lists share options, score, spectrum and Play; only hearts and the time line differ,
        // and all start inactive until a mode is picked.
        control.classicModeObjects = new[] { hearts, control.optionsPanel, control.currentScoreLine.gameObject, control.audioSpectrum.gameObject, play };
        control.timedModeObjects = new[] { control.optionsPanel, control.currentScoreLine.gameObject, control.timeLine.gameObject, control.audioSpectrum.gameObject, play };
        foreach (GameObject modeObject in control.classicModeObjects.Concat(control.timedModeObjects))
            modeObject.SetActive(false);

        control.blur = Picture("Blur", null, "UI/blur").gameObject;
        control.tipPanel = new GameObject("TipPanel");
        control.tipText = Label("TipText", control.tipPanel, "");
        Tap("Close", control.tipPanel, control.TipClosedPressed);

        control.endGamePanel = new GameObject("EndGame");
        Label("GameOverText", control.endGamePanel, "Game over");
        Label("FailText", control.endGamePanel, "Out of attempts");
        Picture("emoji", control.endGamePanel, "UI/sadEmoji");
        control.scoreLine = Label("ScoreLine", control.endGamePanel, "");
        control.maxScoreLine = Label("MaxScoreLine", control.endGamePanel, "");
        Tap("Try again", control.endGamePanel, control.TryAgaingButtonPressed);
        Tap("Main menu", control.endGamePanel, control.MainMenuButtonPressed);
        // NewCard sits under EndGame, so it shows only while both are active.
        control.newCardPanel = new GameObject("NewCard", control.endGamePanel);
        control.newCardImage = Picture("NewCardImage", control.newCardPanel, null);
        foreach (GameObject hidden in new[] { control.blur, control.tipPanel, control.endGamePanel, control.newCardPanel })
            hidden.SetActive(false);

        // The developer panel: 0 to 4 its controls, 5 shown while it is hidden, 6 hides it.
        Debugging debugging = new GameObject("DevPanel").AddComponent<Debugging>();
        debugging.gameController = control;
        debugging.devObjects = new[]
        {
            Tap("Win", debugging.gameObject, debugging.WinPressed),
            Tap("Delete cards", debugging.gameObject, debugging.DeleteCardsPressed),
            Tap("Add cards", debugging.gameObject, debugging.AddAllCards),
            Tap("Auto", debugging.gameObject, debugging.AutoPressed),
            Tap("Stop auto", debugging.gameObject, debugging.StopAutoMode),
            Tap("Show", debugging.gameObject, debugging.ShowPressed),
            Tap("Hide", debugging.gameObject, debugging.HidePressed),
        };
        // Stop auto starts hidden; the panel starts shown, so Show is hidden too.
        debugging.devObjects[4].SetActive(false);
        debugging.devObjects[5].SetActive(false);
    }

    /// <summary>
    /// Callers that pass null replace the entry with a closure once the component it needs exists.
    /// </summary>
    static GameObject Tap(string name, GameObject parent, Action handler)
    {
        GameObject obj = new GameObject(name, parent);
        taps[obj.AddComponent<Button>()] = handler;
        return obj;
    }

    /// <summary>
    /// A null path leaves the image without a sprite; otherwise the sprite is named after the last
    /// path segment, "UI/heart" giving "heart".
    /// </summary>
    static Image Picture(string name, GameObject parent, string sprite)
    {
        Image image = new GameObject(name, parent).AddComponent<Image>();
        image.sprite = sprite == null ? null : Resources.Load<Sprite>(sprite);
        return image;
    }

    static Text Label(string name, GameObject parent, string text)
    {
        Text label = new GameObject(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }
}
