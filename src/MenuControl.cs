/*
 * Drives the main menu: it keeps the background music playing, opens the Game scene and shows the
 * card collection. Opening the collection reads the saved Card entries from PlayerPrefs and gives
 * each owned card's Image its sprite from Resources/Cards. It then disables the buttons of cards
 * still showing the closed sprite, so ShowCard only enlarges owned cards.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuControl : MonoBehaviour
{
    AudioSource audsrc;
    public AudioClip audclip;

    public Image increasedCard;

    public Sprite closedCard;

    public GameObject backgroundPanel;
    public GameObject logo;
    public GameObject buttonsPanel;
    public GameObject backButton;
    public GameObject cardsBackground;
    public GameObject cardsScrollView;
    public GameObject cardPanel;

    string cardName;
    /// <summary>
    /// Card images are matched to saved entries by GameObject name, so each must be named like its
    /// key, for example Card12.
    /// </summary>
    public Image[] cards = new Image[84];
    /// <summary>
    /// This list is kept across openings and never cleared, so each opening appends the saved
    /// entries again. The matching loop stops at the first hit, so the repeats do not change the
    /// sprites shown.
    /// </summary>
    List<string> receivedCards = new List<string>();

    void Start()
    {
        Application.targetFrameRate = 30;

        audsrc = GetComponent<AudioSource>();
        audsrc.clip = audclip;
        audsrc.Play();

        // Same tall-screen test as the Game scene: true when height divided by width, in whole
        // numbers, is 2.
        if (Screen.currentResolution.height / Screen.currentResolution.width == 2)
        {
            // GameObject.Find returns only active objects, so the card views are switched on for
            // the lookups below and off again at the end.
            cardsBackground.SetActive(true);
            backButton.SetActive(true);
            cardsScrollView.SetActive(true);

            RectTransform backgroundRctr = backgroundPanel.GetComponent<RectTransform>();
            RectTransform cardsBackgroundRctr = cardsBackground.GetComponent<RectTransform>();
            RectTransform logoRctr = logo.GetComponent<RectTransform>();
            RectTransform backButtonRctr = backButton.GetComponent<RectTransform>();
            RectTransform mainScrollView = GameObject.Find("MainScrollView").GetComponent<RectTransform>();
            RectTransform mainScrollViewContent = GameObject.Find("MainScrollViewContent").GetComponent<RectTransform>();
            RectTransform scrollbarVertical = GameObject.Find("Scrollbar Vertical").GetComponent<RectTransform>();
            RectTransform enlargedCard = cardPanel.GetComponent<RectTransform>();

            backgroundRctr.sizeDelta = new Vector2(backgroundRctr.sizeDelta.x, backgroundRctr.sizeDelta.y * 1.125f);
            cardsBackgroundRctr.sizeDelta = new Vector2(cardsBackgroundRctr.sizeDelta.x, cardsBackgroundRctr.sizeDelta.y * 1.125f);
            // Tall screens also get a different background sprite from Resources/UI.
            backgroundPanel.GetComponent<Image>().sprite = Resources.Load<Sprite>("UI/newbackground18_9");

            logoRctr.position = new Vector2(logoRctr.position.x, logoRctr.position.y * 1.07f);
            backButtonRctr.position = new Vector2(backButtonRctr.position.x, backButtonRctr.position.y * 1.065f);
            mainScrollView.position = new Vector2(mainScrollView.position.x, mainScrollView.position.y * 1.08f);
            mainScrollView.sizeDelta = new Vector2(mainScrollView.sizeDelta.x, mainScrollView.sizeDelta.y * 1.225f);

            scrollbarVertical.position = new Vector2(scrollbarVertical.position.x, scrollbarVertical.position.y / 1.1f);
            enlargedCard.sizeDelta = new Vector2(enlargedCard.sizeDelta.x, enlargedCard.sizeDelta.y * 1.225f);

            cardsBackground.SetActive(false);
            backButton.SetActive(false);
            cardsScrollView.SetActive(false);
        }
    }

    void Update()
    {
        // Restarts the clip whenever it stops, so the music keeps running while the menu is open.
        if (!audsrc.isPlaying)
            audsrc.Play();
    }

    //----------Start pressed----------
    public void StartPressed()
    {
        audsrc.Stop();
        SceneManager.LoadScene("Game");
    }

    //----------Exit pressed----------
    public void ExitPressed()
    {
        Application.Quit();
    }

    //----------Cards button pressed----------
    public void CardsButtonPressed()
    {
        cardsBackground.SetActive(true);
        backButton.SetActive(true);
        cardsScrollView.SetActive(true);

        backgroundPanel.SetActive(false);
        logo.SetActive(false);
        buttonsPanel.SetActive(false);

        // Order matters: received cards must be read before sprites are replaced, and only then
        // can closed cards be told apart.
        FindReceivedCards();
        LoadReceivedCards();
        DeactivateUnopenedCards();
    }

    //----------Back button pressed----------
    public void BackButtonPressed()
    {
        cardsBackground.SetActive(false);
        backButton.SetActive(false);
        cardsScrollView.SetActive(false);

        backgroundPanel.SetActive(true);
        logo.SetActive(true);
        buttonsPanel.SetActive(true);
    }

    //----------Card pressed----------
    public void ShowCard(Image pressedCard)
    {
        // Closed cards cannot be enlarged; DeactivateUnopenedCards also disables their buttons.
        if (pressedCard.sprite == closedCard)
            return;

        cardPanel.SetActive(true);
        increasedCard.sprite = pressedCard.sprite;
    }

    //----------CloseCard pressed----------
    public void CloseCard()
    {
        cardPanel.SetActive(false);
    }

    //----------Find received cards in PlaterPrefs----------
    void FindReceivedCards()
    {
        // The key range comes from cards.Length, so the number of card images decides which Card
        // keys are read.
        for(int i = 0; i < cards.Length; i++)
        {
            cardName = "Card" + i;
            if (PlayerPrefs.HasKey(cardName))
            {
                receivedCards.Add(PlayerPrefs.GetString(cardName));
            }
        }
    }

    //----------Load received cards from PlayerPrefs----------
    void LoadReceivedCards()
    {
        for (int i = 0; i < cards.Length; i++)
        {
            for(int j = 0; j < receivedCards.Count; j++)
            {
                if(cards[i].name == receivedCards[j])
                {
                    cardName = receivedCards[j];
                    cards[i].sprite = Resources.Load<Sprite>("Cards/" + cardName);
                    break;
                }
            }
        }
    }

    //----------Deactivate unopened cards----------
    void DeactivateUnopenedCards()
    {
        for (int i = 0; i < cards.Length; i++)
        {
            // This is a sprite reference comparison: any card that LoadReceivedCards did not
            // replace still points at closedCard.
            if (cards[i].sprite == closedCard)
                cards[i].GetComponent<Button>().interactable = false;
        }
    }
}
