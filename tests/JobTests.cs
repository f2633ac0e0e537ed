/*
 * Tests drive the same Host the example program uses, starting every test at the Menu scene with
 * an empty, newly created prefs file. They press buttons by name, advance simulated time with
 * Host.Wait, and read results from active objects (their Text, sprites and RectTransforms) and
 * from PlayerPrefs. Answer and Play compare the playing clip's name with the four option titles to
 * pick a right or wrong option. Own writes card keys before a scene reads them. Engine and
 * PlayerPrefs state is static, so the tests depend on running one at a time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's state is shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// One test for each job in JOBS.md, through the scenes the example host builds, then the rules the
/// jobs rest on.
/// </summary>
public class JobTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so this runs before each one; running is reset because
    /// Exit may have cleared it, while Engine.time keeps growing, so tests only use relative waits.
    /// </summary>
    public JobTests()
    {
        PlayerPrefs.path = Path.GetTempFileName();
        Screen.currentResolution = new Resolution { width = 1080, height = 1920 };
        Engine.running = true;
        Host.Open();
    }

    /// <summary>
    /// Find returns null for inactive objects, so Assert.Null(Find(x)) means x is hidden or absent.
    /// </summary>
    static GameObject Find(string name) => GameObject.Find(name);
    static string TextOf(string name) => Find(name).GetComponent<Text>().text;
    static string SpriteOf(string name) => Find(name).GetComponent<Image>().sprite.name;
    static RectTransform Rect(string name) => Find(name).GetComponent<RectTransform>();
    static GameControl Game => Find("Game").GetComponent<GameControl>();
    static string[] Options => Enumerable.Range(1, 4).Select(i => Find("Option" + i).GetComponent<Button>().GetComponentInChildren<Text>().text).ToArray();
    /// <summary>
    /// The clip's name is the last segment of its load path, which the tests compare with the
    /// option titles.
    /// </summary>
    static string Heard => Find("Game").GetComponent<AudioSource>().clip.name;

    static void Answer(bool right)
    {
        // FindIndex picks the first option whose match with Heard equals right. Example: titles {
        // A, B, C, D } and Heard C: right gives index 2, Option3; wrong gives index 0, Option1.
        Host.Press("Option" + (Array.FindIndex(Options, title => (title == Heard) == right) + 1));
    }

    /// <summary>
    /// Expects the Menu scene. Each right answer is followed by a wait for the next round: 0.9 s in
    /// Timed, 1.6 s otherwise. The run then ends by waiting out the timer, or by three wrong
    /// answers.
    /// </summary>
    static void Play(string mode, int rightAnswers)
    {
        Host.Press("Start");
        Host.Press(mode);
        for (int i = 0; i < rightAnswers; i++)
        {
            Answer(true);
            Host.Wait(mode == "Timed" ? 0.9f : 1.6f);
        }
        if (mode == "Timed")
            Host.Wait(62);
        else
            for (int i = 0; i < 3; i++)
            {
                Answer(false);
                Host.Wait(1.6f);
            }
    }

    static void Own(params int[] cards)
    {
        // Keys must be written before the Cards screen or the Game scene reads them.
        foreach (int card in cards)
            PlayerPrefs.SetString("Card" + card, "Card" + card);
    }

    //----------Menu scene----------
    [Fact]
    public void MenuMusic()
    {
        AudioSource music = Find("Menu").GetComponent<AudioSource>();
        Assert.Equal("menu", music.clip.name);
        // The clip lasts 10 seconds, so playing after 25 means Play was called again after it
        // ended.
        Host.Wait(25);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void StartButton()
    {
        AudioSource music = Find("Menu").GetComponent<AudioSource>();
        Host.Press("Start");
        // Only one frame passed since the clip started, so false means the music was stopped on
        // the press.
        Assert.False(music.isPlaying);
        Assert.NotNull(Find("SelectMode"));
    }

    [Fact]
    public void ExitButton()
    {
        Host.Press("Exit");
        Assert.False(Engine.running);
    }

    [Fact]
    public void CardCollection()
    {
        Own(5);
        Host.Press("Cards");
        Assert.Null(Find("Buttons"));
        Assert.Equal("Card5", SpriteOf("Card5"));
        Assert.Equal("closedCard", SpriteOf("Card6"));
        // A closed card keeps its closedCard sprite and cannot be pressed.
        Assert.False(Find("Card6").GetComponent<Button>().interactable);
        Host.Press("Back");
        Assert.Null(Find("CardsScrollView"));
        Assert.NotNull(Find("Buttons"));
    }

    [Fact]
    public void EnlargedCard()
    {
        Own(5);
        Host.Press("Cards");
        Host.Press("Card5");
        Assert.Equal("Card5", SpriteOf("IncreasedCard"));
        Host.Press("Close");
        Assert.Null(Find("CardPanel"));

        // A closed card does not open, even when its handler is called.
        Find("Menu").GetComponent<MenuControl>().ShowCard(Find("Card6").GetComponent<Image>());
        Assert.Null(Find("CardPanel"));
    }

    [Fact]
    public void TallScreenMenu()
    {
        // Set before Open rebuilds the Menu so the scripts see 2160; 1920 × 1.125 = 2160, so
        // backgrounds fill the taller screen.
        Screen.currentResolution = new Resolution { width = 1080, height = 2160 };
        // Card1 is owned so it can be opened at the card step below.
        Own(1);
        Host.Open();
        Assert.Equal(1920 * 1.125f, Rect("Background").sizeDelta.y);
        Assert.Equal("newbackground18_9", SpriteOf("Background"));
        Assert.Equal(960 * 1.07f, Rect("Logo").position.y);
        Assert.Null(Find("CardsScrollView"));
        Host.Press("Cards");
        Assert.Equal(1920 * 1.125f, Rect("CardsBackground").sizeDelta.y);
        Assert.Equal(960 * 1.065f, Rect("Back").position.y);
        Assert.Equal(960 * 1.08f, Rect("MainScrollView").position.y);
        Assert.Equal(1920 * 1.225f, Rect("MainScrollView").sizeDelta.y);
        Assert.Equal(960 / 1.1f, Rect("Scrollbar Vertical").position.y);
        Host.Press("Card1");
        Assert.Equal(1920 * 1.225f, Rect("CardPanel").sizeDelta.y);
        Host.Press("Close");
        Host.Press("Back");
        Assert.NotNull(Find("Logo"));
    }

    //----------Game scene----------
    [Theory]
    [InlineData("Classic", "Hearts", "Song ")]
    [InlineData("Timed", "Time", "Song ")]
    [InlineData("Solo", "Hearts", "Solo ")]
    public void ModeStart(string mode, string ownObject, string titles)
    {
        Host.Press("Start");
        Host.Press(mode);
        Assert.Null(Find("SelectMode"));
        Assert.NotNull(Find(ownObject));
        // Titles start with "Song " from the all-tracks lines or "Solo " from the solo ones;
        // Single checks the heard title is offered exactly once among four distinct titles.
        Assert.StartsWith(titles, Heard);
        Assert.True(Find("Game").GetComponent<AudioSource>().isPlaying);
        Assert.Single(Options, Heard);
        Assert.Equal(4, Options.Distinct().Count());
        Assert.All(Options, title => Assert.StartsWith(titles, title));
        Host.Wait(0.5f);
        Assert.NotEqual("frame0", SpriteOf("Spectrum"));
    }

    [Fact]
    public void AnswerRightAndWrong()
    {
        Host.Press("Start");
        Host.Press("Classic");
        string first = Heard;
        Answer(true);
        Button right = Find("Option" + (Array.IndexOf(Options, first) + 1)).GetComponent<Button>();
        // IndexOf runs after the answer, so Options still shows the round that was just answered.
        Assert.Equal(Game.rAnswer.normalColor, right.colors.normalColor);
        Assert.Equal("Your score: 10", TextOf("Score"));
        Assert.All(Game.optionButtons, button => Assert.False(button.interactable));
        Host.Wait(1.6f);
        Assert.NotEqual(first, Heard);
        Assert.All(Game.optionButtons, button => Assert.True(button.interactable));
        Assert.All(Game.optionButtons, button => Assert.Equal(new Color(1, 1, 1), button.colors.normalColor));
        Answer(false);
        Assert.Contains(Game.optionButtons, button => button.colors.normalColor.Equals(Game.wAnswer.normalColor));
        // A wrong answer takes one heart and adds no points.
        Assert.Equal(2, Game.hitPoints.Count(heart => heart.enabled));
        Assert.Equal("Your score: 10", TextOf("Score"));
    }

    [Fact]
    public void ReplayWhenClipEnds()
    {
        Host.Press("Start");
        Host.Press("Classic");
        // Play stays hidden while the clip plays.
        Assert.Null(Find("Play"));
        // The clip lasts 10 seconds, so after 10.5 it has ended and the spectrum stops changing.
        Host.Wait(10.5f);
        string stopped = SpriteOf("Spectrum");
        Host.Wait(1);
        Assert.Equal(stopped, SpriteOf("Spectrum"));
        Host.Press("Play");
        Assert.Null(Find("Play"));
        Host.Wait(0.5f);
        Assert.NotEqual(stopped, SpriteOf("Spectrum"));
        Host.Wait(5);
        // 5.5 s into the replay; if this call restarted the clip, Play would stay hidden 5.1 s
        // later. It shows, so a call while playing leaves the clip as it was.
        Game.PlayButtonPressed();
        Host.Wait(5.1f);
        Assert.NotNull(Find("Play"));
    }

    [Fact]
    public void TimedCountdown()
    {
        Host.Press("Start");
        Host.Press("Timed");
        Host.Wait(1.5f);
        // The counter drops a second each second: 59 after 1.5 s, 0 after 60.5 s, and the end
        // panel comes only after the next second.
        Assert.Equal("Time left: 59", TextOf("Time"));
        Host.Wait(59);
        Assert.Equal("Time left: 0", TextOf("Time"));
        Assert.Null(Find("EndGame"));
        Host.Wait(1);
        // Timed replaces the "Out of attempts" text with its own.
        Assert.Equal("Time's up :(", TextOf("FailText"));
        Assert.Equal("Your score: 0", TextOf("ScoreLine"));
        Assert.Equal("Max score: 0", TextOf("MaxScoreLine"));
    }

    [Fact]
    public void WinAfterLastSoloTrack()
    {
        Host.Press("Start");
        Host.Press("Solo");
        for (int i = 0; i < 57; i++)
        {
            Answer(true);
            Host.Wait(1.6f);
        }
        Host.Wait(1.5f);
        // 570 points is past Solo's 17-answer card threshold, so a new card shows with the win.
        Assert.Equal("Congratulations!", TextOf("GameOverText"));
        Assert.Equal("You are true army!", TextOf("FailText"));
        Assert.Equal("winEmoji", SpriteOf("emoji"));
        Assert.NotNull(Find("NewCardImage"));
    }

    [Theory]
    [InlineData("Classic", "ClassicModeMax")]
    [InlineData("Timed", "TimeModeMax")]
    [InlineData("Solo", "SoloModeMax")]
    public void BestScoreKept(string mode, string key)
    {
        Play(mode, 1);
        Assert.Equal("Max score: 10", TextOf("MaxScoreLine"));
        Assert.Equal(10, PlayerPrefs.GetInt(key));

        // The next run of the program reads the file again; a lower score leaves the best.
        string nextRun = Path.GetTempFileName();
        // Copying only carries the best score if the game already wrote the file with Save; the
        // new path makes PlayerPrefs reread it.
        File.Copy(PlayerPrefs.path, nextRun, true);
        PlayerPrefs.path = nextRun;
        Host.Open();
        Play(mode, 0);
        Assert.Equal("Max score: 10", TextOf("MaxScoreLine"));
        Assert.Equal(10, PlayerPrefs.GetInt(key));
    }

    [Fact]
    public void CardReward()
    {
        // Every card but 40 is owned, so a reward can only be Card40.
        Own(Enumerable.Range(0, 84).Where(card => card != 40).ToArray());
        // 35 right answers is Classic's card threshold.
        Play("Classic", 35);
        Assert.Equal("Card40", SpriteOf("NewCardImage"));
        Assert.Equal("Card40", PlayerPrefs.GetString("Card40"));
        Host.Press("Main menu");
        Host.Press("Cards");
        Assert.Equal("Card40", SpriteOf("Card40"));
    }

    [Fact]
    public void Tips()
    {
        Host.Press("Start");
        Host.Press("Tip2");
        Assert.NotNull(Find("Blur"));
        Assert.Equal("Guess as many songs as you can in 60 seconds.", TextOf("TipText"));
        Host.Press("Close");
        Assert.Null(Find("TipPanel"));
        Assert.Null(Find("Blur"));
        Host.Press("Tip1");
        Assert.StartsWith("Guess the names of", TextOf("TipText"));
        // Tip3 is pressed while Tip1's text is open; Press ignores overlap, so the mode screen's
        // buttons stay reachable.
        Host.Press("Tip3");
        Assert.StartsWith("Guess the songs of each member", TextOf("TipText"));
    }

    [Fact]
    public void Navigation()
    {
        Host.Press("Start");
        Host.Press("Classic");
        Host.Press("Back");
        Assert.NotNull(Find("SelectMode"));
        // Leaving a running mode stores AudTime.
        Assert.True(PlayerPrefs.HasKey("AudTime"));
        Host.Press("Back");
        Assert.NotNull(Find("Menu"));
        Play("Classic", 0);
        Host.Press("Try again");
        Assert.NotNull(Find("SelectMode"));
        Host.Press("Classic");
        // Classic is already running, so Play's own Start and Classic presses find no button and
        // only pass two frames.
        Play("Classic", 0);
        Host.Press("Main menu");
        Assert.NotNull(Find("Menu"));
    }

    [Fact]
    public void RateUs()
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        // OpenURL prints to the console, so output is captured; the writer is restored before
        // asserting.
        Console.SetOut(output);
        Host.Press("Start");
        Host.Press("Rate us");
        Console.SetOut(console);
        Assert.Contains("OpenURL market://details?id=", output.ToString());
    }

    [Fact]
    public void TallScreenGame()
    {
        // Set before Start, so the Game scene is built for the taller screen.
        Screen.currentResolution = new Resolution { width = 1080, height = 2160 };
        Host.Press("Start");
        Assert.Equal(1920 * 1.125f, Rect("Background").sizeDelta.y);
        Assert.Equal(1920 * 1.125f, Game.blur.GetComponent<RectTransform>().sizeDelta.y);
        Assert.Equal(960 * 1.07f, Rect("SelectMode").position.y);
        Assert.Equal(960 * 1.065f, Rect("Back").position.y);
        Assert.Equal(960 * 1.05f, Game.timeLine.GetComponent<RectTransform>().position.y);
        Host.Press("Classic");
        Assert.Equal(960 * 1.05f, Rect("Hearts").position.y);
        Assert.Equal(960 / 1.4f, Rect("Options").position.y);
        Assert.True(Find("Game").GetComponent<AudioSource>().isPlaying);
    }

    //----------Developer panel----------
    [Theory]
    [InlineData("Classic", 3)]
    [InlineData("Solo", 1)]
    public void WinShortcut(string mode, int moreAnswers)
    {
        Host.Press("Start");
        Host.Press("Win");
        Host.Press(mode);
        Host.Press("Win");
        // Win is pressed before and after choosing the mode; Classic then needs 4 right answers
        // and Solo 2, scoring 40 and 20.
        for (int i = 0; i <= moreAnswers; i++)
        {
            Assert.Null(Find("EndGame"));
            Answer(true);
            Host.Wait(1.6f);
        }
        Host.Wait(1.5f);
        Assert.Equal("Congratulations!", TextOf("GameOverText"));
        Assert.Equal("Your score: " + 10 * (moreAnswers + 1), TextOf("ScoreLine"));
    }

    [Fact]
    public void HideAndShow()
    {
        string[] controls = { "Win", "Delete cards", "Add cards", "Auto", "Hide" };
        Host.Press("Start");
        Host.Press("Hide");
        // Stop auto is left out because it starts hidden.
        Assert.All(controls, name => Assert.Null(Find(name)));
        Host.Press("Show");
        Assert.All(controls, name => Assert.NotNull(Find(name)));
        Assert.Null(Find("Show"));
    }

    [Fact]
    public void AddAndDeleteCards()
    {
        Host.Press("Start");
        // Pressed in the Game scene; the keys are read again when Back and Cards rebuild the Menu.
        Host.Press("Add cards");
        Host.Press("Back");
        Host.Press("Cards");
        Assert.All(Enumerable.Range(0, 84), card => Assert.Equal("Card" + card, SpriteOf("Card" + card)));
        Host.Press("Back");
        Host.Press("Start");
        Host.Press("Delete cards");
        Assert.All(Enumerable.Range(0, 84), card => Assert.False(PlayerPrefs.HasKey("Card" + card)));
    }

    [Fact]
    public void AutoAnswer()
    {
        Host.Press("Start");
        Host.Press("Auto");
        // Auto pressed before a mode shows no Stop auto button.
        Assert.Null(Find("Stop auto"));
        Host.Press("Classic");
        Host.Press("Auto");
        Assert.Null(Find("Auto"));
        Host.Wait(3.1f);
        // The first auto answer lands within 3.1 s, the next within 4 s more.
        Assert.Equal("Your score: 10", TextOf("Score"));
        Host.Wait(4);
        Assert.Equal("Your score: 20", TextOf("Score"));
        Host.Press("Stop auto");
        Host.Wait(4);
        Assert.Equal("Your score: 20", TextOf("Score"));

        // At the Win shortcut's point it answers once more, then ends.
        Host.Press("Win");
        Host.Press("Auto");
        Host.Wait(11);
        Assert.Equal("Your score: 30", TextOf("Score"));

        // Win pressed just after an auto answer still ends it, before the run is won.
        Host.Press("Back");
        Host.Press("Classic");
        Host.Press("Auto");
        Host.Wait(3.2f);
        Host.Press("Win");
        Host.Wait(30);
        Assert.Null(Find("EndGame"));
    }

    //----------Rules the jobs rest on----------
    [Fact]
    public void ThirdWrongAnswerEndsClassic()
    {
        Host.Press("Start");
        Host.Press("Classic");
        for (int i = 0; i < 2; i++)
        {
            Answer(false);
            Host.Wait(1.6f);
        }
        Assert.Null(Find("EndGame"));
        Answer(false);
        // The third wrong answer hides the last heart at once, but the end panel waits about 1.6
        // s.
        Assert.All(Game.hitPoints, heart => Assert.False(heart.enabled));
        Host.Wait(1);
        Assert.Null(Find("EndGame"));
        Host.Wait(0.6f);
        Assert.NotNull(Find("EndGame"));
    }

    [Fact]
    public void TimedWrongAnswerHidesNoHeart()
    {
        Host.Press("Start");
        Host.Press("Timed");
        Answer(false);
        // Timed has no hearts to take; its buttons return within 0.9 s.
        Assert.All(Game.hitPoints, heart => Assert.True(heart.enabled));
        Host.Wait(0.9f);
        Assert.All(Game.optionButtons, button => Assert.True(button.interactable));
    }

    /// <summary>
    /// Thresholds are in right answers at 10 points each: Classic 35, 350 points; Timed and Solo
    /// 17, 170 points.
    /// </summary>
    [Theory]
    [InlineData("Classic", 34, false)]
    [InlineData("Classic", 35, true)]
    [InlineData("Timed", 16, false)]
    [InlineData("Timed", 17, true)]
    [InlineData("Solo", 16, false)]
    [InlineData("Solo", 17, true)]
    public void CardThresholds(string mode, int rightAnswers, bool card)
    {
        Play(mode, rightAnswers);
        Assert.Equal(card, Find("NewCard") != null);
        // The prefs file starts empty, so any card key proves a reward.
        Assert.Equal(card, Enumerable.Range(0, 84).Any(i => PlayerPrefs.HasKey("Card" + i)));
    }

    [Fact]
    public void NoCardWhenAllOwned()
    {
        Own(Enumerable.Range(0, 84).ToArray());
        Play("Classic", 35);
        Assert.NotNull(Find("EndGame"));
        // With all 84 cards owned there is nothing to give, and the end panel shows without
        // NewCard.
        Assert.Null(Find("NewCard"));
    }
}
