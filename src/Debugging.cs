/*
 * Developer controls for testing the quiz. They move the shared GameControl forward, show or hide
 * a set of debug objects, fill or clear the saved card collection, and can answer questions
 * automatically. Every game-related action reads the GameControl reference copied in Start, so
 * none of them work before Start has run. Auto mode keeps pressing the correct option through
 * GameControl.OptionPressed until the mode's last index is reached or StopAutoMode cancels it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Debugging : MonoBehaviour
{

    public GameControl gameController;
    GameControl gameControl;
    /// <summary>
    /// Indices 0 to 4 are shown and hidden as a group, while 5 and 6 are switched the opposite way.
    /// Indices 3 and 4 also swap when auto mode starts and stops.
    /// </summary>
    public GameObject[] devObjects = new GameObject[7];
    /// <summary>
    /// Must match the card count in GameControl so that the same keys, Card0 to Card83, are
    /// touched.
    /// </summary>
    int cardsCount = 84;

    //----------Win button pressed----------
    public void WinPressed()
    {
        if (gameControl.gameMode == null)
            return;

        // In Classic, setting 81 means four more answers take the iterator from 81 to 84, after
        // which Wait ends the game. In Solo, setting 56 means two answers take it to 57, the solo
        // index count.
        switch (gameControl.gameMode)
        {
            case "Classic": gameControl.playedTracksIterator = 81;
                break;
            case "Timed": gameControl.playedTracksIterator = 81;
                break;
            case "Solo": gameControl.playedTracksIterator = 56;
                break;
        }
    }

    //----------Fisplay devObjects off button pressed----------
    public void HidePressed()
    {
        for (int i = 0; i < 5; i++)
        {
            devObjects[i].SetActive(false);
        }

        devObjects[5].SetActive(true);
        devObjects[6].SetActive(false);
    }

    //----------Display devObjects on button pressed----------
    public void ShowPressed()
    {
        for (int i = 0; i < 5; i++)
        {
            devObjects[i].SetActive(true);
        }

        devObjects[5].SetActive(false);
        devObjects[6].SetActive(true);
    }

    //----------Delete all cards from cache button pressed----------
    public void DeleteCardsPressed()
    {
        // Removes the saved entries that GameControl.GetNewCard writes and FindReceivedCards
        // reads, so the collection becomes empty.
        for (int i = 0; i < cardsCount; i++)
        {
            PlayerPrefs.DeleteKey("Card" + i);
        }
    }

    //----------Add all cards to cache button pressed----------
    public void AddAllCards()
    {
        for (int i = 0; i < cardsCount; i++)
        {
            // With every key stored, GameControl.GetNewCard sees a full collection and awards
            // nothing.
            PlayerPrefs.SetString("Card" + i, "Card" + i);
        }
    }

    //----------Autoanswerring is enabled----------
    public void AutoPressed()
    {
        // gameMode stays empty until a mode button is pressed, so there are no options to answer
        // yet.
        if (gameControl.gameMode == string.Empty)
            return;

        // The first answer comes after 3 seconds, then one every 4 seconds. The string must match
        // the method name for Invoke to find it.
        InvokeRepeating("AutoAnswerring", 3, 4);
        devObjects[3].SetActive(false);
        devObjects[4].SetActive(true);
    }

    //----------Method that automaticlly answers----------
    void AutoAnswerring()
    {
        // The repeat stops once the mode's final index is reached, but this call still answers the
        // current question.
        switch (gameControl.gameMode)
        {
            case "Classic":
                if (gameControl.playedTracksIterator >= 81)
                    CancelInvoke("AutoAnswerring");
                break;
            case "Timed":
                if (gameControl.playedTracksIterator >= 81)
                    CancelInvoke("AutoAnswerring");
                break;
            case "Solo":
                if (gameControl.playedTracksIterator >= 56)
                    CancelInvoke("AutoAnswerring");
                break;
        }

        // OptionPressed is called directly, not through a click, so it runs even while the buttons
        // are locked after an answer.
        foreach (Button button in gameControl.optionButtons)
        {
            if (button.GetComponentInChildren<Text>().text == gameControl.rightAnswer)
            {
                gameControl.OptionPressed(button);
            }
        }
    }

    //----------Button StopAutoMode pressed----------
    public void StopAutoMode()
    {
        CancelInvoke("AutoAnswerring");
        devObjects[3].SetActive(true);
        devObjects[4].SetActive(false);
    }

    private void Start()
    {
        // The other methods use gameControl, so the Inspector field must be assigned before Start
        // runs.
        gameControl = gameController;
    }
}
