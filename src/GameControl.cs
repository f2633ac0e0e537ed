/*
 * Runs one quiz round in the Game scene. A mode button fills a shuffled index order; GoToNextTrack
 * then loads and plays the clip at the current position, and RandomizeOptions writes the right
 * title and three other titles onto the four buttons. A pressed option goes through CheckAnswer,
 * which scores or removes a life and starts Wait. After its delay, Wait either ends the game or
 * moves to the next track, so the cycle repeats. playedTracksIterator, rightAnswer and gameMode
 * are state shared across these steps and with Debugging, and game-over paths update best scores
 * and may award a card stored in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameControl : MonoBehaviour
{
    AudioSource audiosrc;

    //----Game objects----
    public AudioClip currentClip;

    public GameObject backButton;
    public GameObject modeSelectionPanel;
    public GameObject optionsPanel;
    public GameObject endGamePanel;
    public GameObject blur;
    public GameObject backgroundPanel;
    public GameObject tipPanel;

    /// <summary>
    /// Copied from the first option button in Start. Wait puts it back on all buttons after each
    /// answer, replacing rAnswer or wAnswer.
    /// </summary>
    ColorBlock defaultButtonColor;
    public ColorBlock wAnswer;
    public ColorBlock rAnswer;
    public Text rightAnswerText;
    /// <summary>
    /// The mode loops switch on only indices 0 to Length-2. The last element is shown by Update
    /// when the clip has finished during a game and hidden again by Update or PlayButtonPressed.
    /// </summary>
    public GameObject[] classicModeObjects = new GameObject[5];
    public GameObject[] timedModeObjects = new GameObject[5];

    /// <summary>
    /// Each right answer adds 10, so the card thresholds of 170 and 350 in GameOver mean 17 and 35
    /// right answers.
    /// </summary>
    public int currentScore;
    int maxScoreClassicMode;
    int maxScoreTimeMode;
    int maxScoreSoloMode;

    public GameObject newCardPanel;
    public Image newCardImage;

    public Text currentScoreLine;
    public Text scoreLine;
    public Text maxScoreLine;
    public Text timeLine;
    public Text tipText;

    /// <summary>
    /// Seconds left in Timed mode. Wait also checks it for zero so it does not move to another
    /// track.
    /// </summary>
    int time = 60;

    /// <summary>
    /// Position in the shuffled index array. GoToNextTrack reads the entry here and then
    /// increments, so while a track plays this equals the number of tracks started.
    /// </summary>
    public int playedTracksIterator;
    string currentTrackName;
    int cardsCount = 84;
    public string rightAnswer = string.Empty;
    public string gameMode = string.Empty;
    /// <summary>
    /// Misses allowed before game over. With three hit points, the third miss finds it at zero.
    /// </summary>
    int attemptsCount = 2;

    public Button[] optionButtons = new Button[4];
    public Image[] hitPoints = new Image[3];


    public string[] allTracksTitles = new string[84];
    public string[] soloTracksTitles = new string[57];
    /// <summary>
    /// Shuffled positions into the matching title array, filled by GenerateTrackSequence. The
    /// titles are also the clip names under Resources/Audio.
    /// </summary>
    int[] allTracksInd = new int[84];
    int[] soloTracksInd = new int[57];

    //----Images-----
    public Image audioSpectrum;
    public Sprite[] frames = new Sprite[104];
    public float frameRate = 0.1f;
    int currentImage = 0;
    /// <summary>
    /// True from GenerateTrackSequence until a game-over path runs. Update reacts to a finished
    /// clip only while it is true.
    /// </summary>
    bool isGame = false;

    //----------Image changing method----------
    void ChangeImage()
    {
        // Wrapping to 0 is followed by the increment, so after the first pass the frames cycle
        // through indices 1 to Length-1. With 104 frames, 103 is followed by 1.
        if (currentImage == frames.Length - 1)
            currentImage = 0;

        currentImage++;
        audioSpectrum.sprite = frames[currentImage];
    }

    void Start()
    {
        // Integer division: 2160/1080 and 2340/1080 both give 2, while 1920/1080 gives 1. Only
        // screens from two to just under three times as tall as wide get the stretched layout.
        if (Screen.currentResolution.height / Screen.currentResolution.width == 2)
        {
            RectTransform backgroundRctr = backgroundPanel.GetComponent<RectTransform>();
            RectTransform blurRctr = blur.GetComponent<RectTransform>();
            // GameObject.Find returns only active objects, so SelectMode must be active when Start
            // runs.
            RectTransform modeSelectionRctr = GameObject.Find("SelectMode").GetComponent<RectTransform>();
            RectTransform backButtonRctr = backButton.GetComponent<RectTransform>();
            RectTransform classicObjectRctr = classicModeObjects[0].GetComponent<RectTransform>();
            RectTransform classicObject2Rctr = classicModeObjects[1].GetComponent<RectTransform>();
            RectTransform timedObjectRctr = timedModeObjects[2].GetComponent<RectTransform>();

            backgroundRctr.sizeDelta = new Vector2(backgroundRctr.sizeDelta.x, backgroundRctr.sizeDelta.y * 1.125f);
            blurRctr.sizeDelta = new Vector2(blurRctr.sizeDelta.x, blurRctr.sizeDelta.y * 1.125f);
            modeSelectionRctr.position = new Vector2(modeSelectionRctr.position.x, modeSelectionRctr.position.y * 1.07f);
            backButtonRctr.position = new Vector2(backButtonRctr.position.x, backButtonRctr.position.y * 1.065f);
            classicObjectRctr.position = new Vector2(classicObjectRctr.position.x, classicObjectRctr.position.y * 1.05f);
            classicObject2Rctr.position = new Vector2(classicObject2Rctr.position.x, classicObject2Rctr.position.y / 1.4f);
            timedObjectRctr.position = new Vector2(timedObjectRctr.position.x, timedObjectRctr.position.y * 1.05f);
        }

        Application.targetFrameRate = 30;

        // Must happen before any answer, because Wait restores this colour block.
        defaultButtonColor = optionButtons[0].colors;

        audiosrc = GetComponent<AudioSource>();

        // Loads the best scores so CheckSavedScores compares against the saved values.
        LoadSavedScores();
    }

    void Update()
    {
        // While a game runs and nothing is playing, stop the spectrum animation and show the
        // finished-clip object.
        if (!audiosrc.isPlaying && isGame == true)
        {
            CancelInvoke("ChangeImage");
            classicModeObjects[4].SetActive(true);
        }
        else
        {
            classicModeObjects[4].SetActive(false);
        }
    }

    //----------Back button pressed----------
    public void BackButtonPressed()
    {
        PlayerPrefs.SetFloat("AudTime", 0);
        PlayerPrefs.Save();

        // These objects are active only during a Classic/Solo or Timed round. Back from a round
        // reloads Game; from anywhere else it loads Menu.
        if(classicModeObjects[0].activeInHierarchy || timedModeObjects[2].activeInHierarchy)
        {
            SceneManager.LoadScene("Game");
        }
        else
        {
            SceneManager.LoadScene("Menu");
        }
    }

    //----------Classic Mode mode pressed----------
    public void ClassicModeButtonPressed()
    {
        // gameMode must be set before GenerateTrackSequence, which picks the index array from it.
        gameMode = "Classic";

        modeSelectionPanel.SetActive(false);

        for (int i = 0; i < classicModeObjects.Length - 1; i++)
        {
            classicModeObjects[i].SetActive(true);
        }

        // Order matters: the index array must be filled before GoToNextTrack reads it, and
        // RandomizeOptions needs the currentTrackName that GoToNextTrack sets.
        GenerateTrackSequence(allTracksTitles);
        GoToNextTrack(allTracksInd, allTracksTitles);
        RandomizeOptions(allTracksTitles);
    }

    //----------Timed mode pressed----------
    public void TimeLimitedModeButtonPressed()
    {
        gameMode = "Timed";

        modeSelectionPanel.SetActive(false);

        for (int i = 0; i < timedModeObjects.Length - 1; i++)
        {
            timedModeObjects[i].SetActive(true);
        }

        GenerateTrackSequence(allTracksTitles);
        GoToNextTrack(allTracksInd, allTracksTitles);
        RandomizeOptions(allTracksTitles);
        // The timer ticks once per second, starting one second after the round begins.
        InvokeRepeating("RunTimer", 1.0f, 1.0f);
    }

    //----------Solo mode pressed----------
    public void SoloModeButtonPressed()
    {
        gameMode = "Solo";

        modeSelectionPanel.SetActive(false);

        // Solo shows the same objects as Classic, including the hit points, but uses its own title
        // and index arrays.
        for (int i = 0; i < classicModeObjects.Length - 1; i++)
        {
            classicModeObjects[i].SetActive(true);
        }

        GenerateTrackSequence(soloTracksTitles);
        GoToNextTrack(soloTracksInd, soloTracksTitles);
        RandomizeOptions(soloTracksTitles);
    }

    //----------Option button pressed----------
    public void OptionPressed(Button pressedButton)
    {
        CheckAnswer(pressedButton);
    }

    //----------Music button pressed----------
    public void PlayButtonPressed()
    {
        // Presses are ignored while a clip is playing, so a replay happens only after it ends.
        if (audiosrc.isPlaying)
            return;

        CancelInvoke("ChangeImage");
        audiosrc.Stop();
        audiosrc.PlayOneShot(currentClip);
        InvokeRepeating("ChangeImage", 0.1f, frameRate);
        classicModeObjects[4].SetActive(false);
    }

    //----------Try again button pressed----------
    public void TryAgaingButtonPressed()
    {
        SceneManager.LoadScene("Game");
    }

    //----------Exit to menu button pressed----------
    public void MainMenuButtonPressed()
    {
       SceneManager.LoadScene("Menu");
    }

    //----------Tip button pressed----------
    public void TipButtonPressed(string tipNum)
    {
        blur.SetActive(true);
        tipPanel.SetActive(true);

        // An unknown tipNum still opens the panel but leaves its previous text.
        switch (tipNum)
        {
            case "tip1":
                tipText.text = "Guess the names of BTS songs. Unlimited time and 3 attempts.";
                break;
            case "tip2":
                tipText.text = "Guess as many songs as you can in 60 seconds.";
                break;
            case "tip3":
                tipText.text = "Guess the songs of each member of BTS. Unlimited time and 3 attempts.";
                break;
        }
    }

    //----------Tip button closed----------
    public void TipClosedPressed()
    {
        blur.SetActive(false);
        tipPanel.SetActive(false);
    }

    //----------Rate us button pressed----------
    public void RateUsButtonPressed()
    {
        Application.OpenURL("market://details?id=com.elnoRen.BTSMUSICQUIZ");
    }

    //----------Choice random tracks of BTS message----------
    void GenerateTrackSequence(string[] trackTitles)
    {
        // Marks the round as running so Update can react when the clip finishes.
        isGame = true;

        // Each slot draws a random index. If the value already appears in an earlier slot, i is
        // decremented so the slot is drawn again, which yields a permutation of 0 to Length-1. For
        // three titles, draws 2, 2, 0, 1 fill the slots as 2, 0, 1.
        if (gameMode == "Classic" || gameMode == "Timed")
        {
            for (int i = 0; i < trackTitles.Length; i++)
            {
                allTracksInd[i] = Random.Range(0, trackTitles.Length);

                if (i > 0)
                {
                    for (int j = 0; j < i; j++)
                    {
                        if (allTracksInd[i] == allTracksInd[j])
                        {
                            i--;
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < trackTitles.Length; i++)
            {
                soloTracksInd[i] = Random.Range(0, trackTitles.Length);

                if (i > 0)
                {
                    for (int j = 0; j < i; j++)
                    {
                        if (soloTracksInd[i] == soloTracksInd[j])
                        {
                            i--;
                            break;
                        }
                    }
                }
            }
        }
    }

    //----------Update the audio data and audio which is played ----------
    void GoToNextTrack(int[] playedTracks, string[] tracks)
    {
        // playedTracksIterator must be below the index array length here, or the lookup fails.
        currentTrackName = tracks[playedTracks[playedTracksIterator]];
        playedTracksIterator++;

        //----Loading audio clip----
        currentClip = Resources.Load<AudioClip>("Audio/" + currentTrackName);
        audiosrc.clip = currentClip;

        //----Play sound once----
        audiosrc.PlayOneShot(currentClip);
        // The spectrum animation starts with the clip. Wait, Update or a game-over path cancels
        // it.
        InvokeRepeating("ChangeImage", 0.1f, frameRate);
    }

    //----------Randomise set of answers----------
    void RandomizeOptions(string[] trackTitles)
    {
        int rightOptionIndex = 0;
        int[] wrongOptionInd = new int[3];
        int trackIndex = 0;

        //----Random arrangement of buttons----
        rightOptionIndex = Random.Range(0, 4);

        //----Right answer is defined----
        for (int i = 0; i < trackTitles.Length; i++)
        {
            // trackIndex keeps the right title's position so the wrong options can exclude it.
            if(currentTrackName == trackTitles[i])
            {
                rightAnswer = trackTitles[i];
                trackIndex = i;
                break;
            }
        }

        optionButtons[rightOptionIndex].GetComponentInChildren<Text>().text = rightAnswer;

        //----Radnomising wrong options----
        for (int i = 0; i < 3; i++)
        {
            int ind = -1;
            do
            {
                ind = Random.Range(0, trackTitles.Length);
            }
            while (ind == trackIndex);

            wrongOptionInd[i] = ind;

            if (i > 0)
            {
                for (int j = 0; j < i; j++)
                {
                    if (wrongOptionInd[i] == wrongOptionInd[j])
                    {
                        i--;
                        break;
                    }
                }
            }
        }

        //----Set options in buttons----
        int iterator = 0;
        // Fills the other three buttons in order; for example, with rightOptionIndex 2, buttons 0,
        // 1 and 3 get wrongOptionInd[0], [1] and [2].
        for (int i = 0; i < 4; i++)
        {
            if (i == rightOptionIndex)
                continue;

            optionButtons[i].GetComponentInChildren<Text>().text = trackTitles[wrongOptionInd[iterator]];
            iterator++;
        }
    }

    //----------Check correct answers----------
    void CheckAnswer(Button pressedButton)
    {
        // Locks all four buttons so only one answer counts per question. Wait unlocks them.
        for (int i = 0; i < 4; i++)
        {
            optionButtons[i].interactable = false;
        }

        if (pressedButton.GetComponentInChildren<Text>().text == rightAnswer)
        {
            //----Right answer----
            pressedButton.colors = rAnswer;
            currentScore += 10;
            currentScoreLine.text = "Your score: " + currentScore;

            // Classic and Solo pause 1.5 s before the next track; Timed pauses 0.8 s.
            if(gameMode == "Classic" || gameMode == "Solo")
                StartCoroutine(Wait(new WaitForSeconds(1.5f)));
            else
                StartCoroutine(Wait(new WaitForSeconds(0.8f)));
        }
        else
        {
            //----Wrong answer----
            pressedButton.colors = wAnswer;

            // Lives apply only while classicModeObjects[0] is active, which the Classic and Solo
            // buttons switch on. A wrong answer in Timed costs only the delay.
            if (classicModeObjects[0].activeInHierarchy)
            {
                //----Decrease lives----
                for (int i = 0; i < 3; i++)
                {
                    // Hides the first hit point that is still visible.
                    if (hitPoints[i].enabled)
                    {
                        hitPoints[i].enabled = false;
                        break;
                    }
                }

                // attemptsCount drops 2 to 1 to 0 on the first two misses. The third miss finds 0
                // and ends the game without starting Wait.
                if (attemptsCount == 0)
                {
                    //----GameOver----
                    isGame = false;
                    StartCoroutine(GameOver());
                    return;
                }
                attemptsCount--;
                StartCoroutine(Wait(new WaitForSeconds(1.5f)));
            }
            else if(gameMode == "Classic" || gameMode == "Solo")
            {
                StartCoroutine(Wait(new WaitForSeconds(1.5f)));
            }
            else
            {
                StartCoroutine(Wait(new WaitForSeconds(0.8f)));
            }
        }
    }

    //----------Delay----------
    IEnumerator Wait(WaitForSeconds waitForSeconds)
    {
        yield return waitForSeconds;

        audiosrc.Stop();
        CancelInvoke("ChangeImage");

        // The end check runs before advancing: Classic finishes after all 84 index entries have
        // played, and Solo after all 57. Timed has no such check here.
        if (playedTracksIterator == allTracksInd.Length && gameMode == "Classic")
        {
            //----GameOver----
            StartCoroutine(GameOverWin());
            yield break;
        }
        else if (playedTracksIterator == soloTracksInd.Length && gameMode == "Solo")
        {
            //----GameOver----
            StartCoroutine(GameOverWin());
            yield break;
        }
        else if (time == 0)
            yield break;

        for (int i = 0; i < 4; i++)
        {
            optionButtons[i].interactable = true;
            optionButtons[i].colors = defaultButtonColor;
        }

        if(gameMode == "Classic" || gameMode == "Timed")
        {
            GoToNextTrack(allTracksInd, allTracksTitles);
            RandomizeOptions(allTracksTitles);
        }
        else if(gameMode == "Solo")
        {
            GoToNextTrack(soloTracksInd, soloTracksTitles);
            RandomizeOptions(soloTracksTitles);
        }

    }

    //----------Timed mode timer realisation----------
    void RunTimer()
    {
        // time counts down from 60, one per call. The call that finds 0 ends the round, about 61
        // seconds after start given the one-second initial delay.
        if(time == 0)
        {
            audiosrc.Stop();
            CancelInvoke("RunTimer");
            StartCoroutine(GameOver());
            return;
        }
        time--;
        timeLine.text = "Time left: " + time;
    }

    //----------GameOver----------
    IEnumerator GameOver()
    {
        // Timed ends at once, while Classic and Solo wait 1.5 s before showing the end panel.
        switch (gameMode)
        {
            case "Timed":
                isGame = false;

                audiosrc.Stop();
                CancelInvoke("ChangeImage");
                endGamePanel.SetActive(true);
                blur.SetActive(true);
                scoreLine.text = "Your score: " + currentScore;

                // FailText is found by name, so it must be active once endGamePanel is shown.
                Text failText = GameObject.Find("FailText").GetComponent<Text>();
                failText.text = "Time's up :(";

                CheckSavedScores();

                // A card is awarded for 170 points or more in Timed, 350 in Classic and 170 in
                // Solo.
                if(currentScore >= 170)
                {
                    GetNewCard();
                }

                break;
            case "Classic":
            case "Solo":

                yield return new WaitForSeconds(1.5f);

                isGame = false;

                audiosrc.Stop();
                CancelInvoke("ChangeImage");
                endGamePanel.SetActive(true);
                blur.SetActive(true);
                scoreLine.text = "Your score: " + currentScore;

                CheckSavedScores();

                if (gameMode == "Classic" && currentScore >= 350)
                {
                    GetNewCard();
                }
                else if(gameMode == "Solo" && currentScore >= 170)
                {
                    GetNewCard();
                }
                break;
        }
    }

    //----------GameOver Win----------
    IEnumerator GameOverWin()
    {
        // Reached only from Wait after the final Classic or Solo track. It always tries to award a
        // card, with no score threshold.
        yield return new WaitForSeconds(1.5f);

        isGame = false;

        audiosrc.Stop();
        CancelInvoke("ChangeImage");
        endGamePanel.SetActive(true);
        blur.SetActive(true);
        scoreLine.text = "Your score: " + currentScore;

        Text failText = GameObject.Find("FailText").GetComponent<Text>();
        Text gameOverText = GameObject.Find("GameOverText").GetComponent<Text>();
        Image emoji = GameObject.Find("emoji").GetComponent<Image>();

        emoji.sprite = Resources.Load<Sprite>("UI/winEmoji");
        gameOverText.fontSize = 90;
        failText.fontSize = 80;
        failText.text = "You are true army!";
        gameOverText.text = "Congratulations!";

        CheckSavedScores();
        GetNewCard();

    }

    //----------Get score data for each game mode----------
    void LoadSavedScores()
    {
        // Keys that are missing, as on a first run, leave the best scores at 0.
        if (PlayerPrefs.HasKey("ClassicModeMax"))
        {
            maxScoreClassicMode = PlayerPrefs.GetInt("ClassicModeMax");
        }
        if (PlayerPrefs.HasKey("TimeModeMax"))
        {
            maxScoreTimeMode = PlayerPrefs.GetInt("TimeModeMax");
        }
        if (PlayerPrefs.HasKey("SoloModeMax"))
        {
            maxScoreSoloMode = PlayerPrefs.GetInt("SoloModeMax");
        }
    }

    //----------Check saved scores for each game mode----------
    void CheckSavedScores()
    {
        // The best score is written and saved only when beaten. Either way the label shows the
        // mode's current best.
        switch (gameMode)
        {
            case "Classic":
                if (currentScore > maxScoreClassicMode)
                {
                    maxScoreClassicMode = currentScore;
                    maxScoreLine.text = "Max score: " + maxScoreClassicMode;

                    PlayerPrefs.SetInt("ClassicModeMax", maxScoreClassicMode);
                    PlayerPrefs.Save();
                }
                else
                {
                    maxScoreLine.text = "Max score: " + maxScoreClassicMode;
                }

                break;
            case "Timed":
                if (currentScore > maxScoreTimeMode)
                {
                    maxScoreTimeMode = currentScore;
                    maxScoreLine.text = "Max score: " + maxScoreTimeMode;

                    PlayerPrefs.SetInt("TimeModeMax", maxScoreTimeMode);
                    PlayerPrefs.Save();
                }
                else
                {
                    maxScoreLine.text = "Max score: " + maxScoreTimeMode;
                }


                break;
            case "Solo":
                if (currentScore > maxScoreSoloMode)
                {
                    maxScoreSoloMode = currentScore;
                    maxScoreLine.text = "Max score: " + maxScoreSoloMode;

                    PlayerPrefs.SetInt("SoloModeMax", maxScoreSoloMode);
                    PlayerPrefs.Save();
                }
                else
                {
                    maxScoreLine.text = "Max score: " + maxScoreSoloMode;
                }

                break;
        }
    }

    //----------Find received cards----------
    List<string> FindReceivedCards()
    {
        string cardName;
        List<string> receivedCards = new List<string>();

        // Collects the stored values of Card0 to Card83. Each value equals its key, because
        // GetNewCard stores it that way.
        for (int i = 0; i < cardsCount; i++)
        {
            cardName = "Card" + i;
            if (PlayerPrefs.HasKey(cardName))
            {
                receivedCards.Add(PlayerPrefs.GetString(cardName));
            }
        }

        return receivedCards;
    }

    //----------Random card for getting----------
    void GetNewCard()
    {
        string newCard = null;
        List<string> receivedCards = FindReceivedCards();

        // With every card already held, nothing is awarded and the card panel is not shown.
        if (receivedCards.Count == cardsCount)
            return;

        // A draw that matches a held card decrements i and is repeated. Only the draw from the
        // final pass is kept, and since i is above 0 there, it is checked against receivedCards.
        // For example, when only Card5 is held, a last draw of Card5 is redrawn until another
        // number comes up.
        for (int i = 0; i < cardsCount; i++)
        {
            newCard = "Card" + Random.Range(0, cardsCount);

            if (i > 0)
            {
                for (int j = 0; j < receivedCards.Count; j++)
                {
                    if (newCard == receivedCards[j])
                    {
                        i--;
                        break;
                    }
                }
            }
        }

        // Moves the end panel up by multiplying its y position by 1.2 before the card panel
        // appears.
        RectTransform rctTrans = endGamePanel.GetComponent<RectTransform>();
        rctTrans.position = new Vector2(rctTrans.position.x, rctTrans.position.y * 1.2f);

        newCardPanel.SetActive(true);
        newCardImage.sprite = Resources.Load<Sprite>("Cards/" + newCard);
        // Stores the key and the value as the same card name, which both card readers rely on.
        PlayerPrefs.SetString(newCard, newCard);
        PlayerPrefs.Save();
    }

}
