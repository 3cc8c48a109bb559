/*
 * Lets the player edit lobby size and name from the main menu and writes the results into
 * LobbySettings. Awake publishes the instance for the menu patches, wires each button and starts
 * with both panels hidden. Blank fields stand for defaults: opening the panel shows default values
 * as blank, and applying blank fields stores a size of 4 and the player name placeholder.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIWobblyLobbySettingsCanvas : UICanvas
{
    public static UIWobblyLobbySettingsCanvas Instance { get; private set; } = null;

    //Main

    [Header("Main")]
    [SerializeField] private Button settingsButton = null;
    [SerializeField] private GameObject settingsBox = null;

    [SerializeField] private Button backButton = null;
    [SerializeField] private Button defaultButton = null;
    [SerializeField] private Button applyButton = null;

    [SerializeField] private TMP_InputField serverSizeInput = null;
    [SerializeField] private TMP_InputField serverNameInput = null;
    [SerializeField] private TextMeshProUGUI errorText = null;

    //Info

    [Header("Info")]
    [SerializeField] private Button infoButton = null;
    [SerializeField] private GameObject infoBox = null;
    [SerializeField] private Button infoBackButton = null;


    protected override void Awake()
    {
        base.Awake();
        // Patches reach this canvas through Instance to show or hide it along with the main menu
        // canvases.
        Instance = this;
        settingsButton.onClick.AddListener(SettingsClick);
        backButton.onClick.AddListener(BackClick);
        defaultButton.onClick.AddListener(DefaultClick);
        applyButton.onClick.AddListener(ApplyClick);
        infoButton.onClick.AddListener(InfoClick);
        infoBackButton.onClick.AddListener(InfoBackClick);
        ForceHide();

        infoBox.SetActive(false);
        settingsBox.SetActive(false);
    }


    private void SettingsClick()
    {
        errorText.gameObject.SetActive(false);
        infoBox.SetActive(false);

        // Toggles the panel but reloads the inputs from LobbySettings either way, which discards
        // unapplied edits.
        settingsBox.SetActive(!settingsBox.activeSelf);

        // Default values appear as empty inputs, so a blank field always means the default.
        serverSizeInput.text = LobbySettings.GetLobbySize() == 4 ? "" : LobbySettings.GetLobbySize().ToString();
        serverNameInput.text = LobbySettings.GetLobbyNameTemplate() == "%{Player.Name}" ? "" : LobbySettings.GetLobbyNameTemplate();
    }
    private void BackClick()
    {
        settingsBox.SetActive(false);
        infoBox.SetActive(false);
        // Leaving the panel also clears both inputs.
        DefaultClick();
    }
    private void DefaultClick()
    {
        serverSizeInput.text = "";
        serverNameInput.text = "";
    }
    private void ApplyClick()
    {

        // Only a number below 1 is rejected, so "0" shows the error. Text that is not a number,
        // such as "abc" or a blank field, is accepted and stores the default size of 4.
        if (int.TryParse(serverSizeInput.text, out int sizeResult) && sizeResult < 1)
        {
            ShowError("Invalid lobby size\n(must be 1 or higher)");
        }
        else
        {
            settingsBox.SetActive(false);
            LobbySettings.SetLobbyName(string.IsNullOrEmpty(serverNameInput.text) ? "%{Player.Name}" : serverNameInput.text);
            LobbySettings.SetLobbySize(int.TryParse(serverSizeInput.text, out int result) ? result : 4);
        }
    }

    private void InfoClick()
    {
        infoBox.SetActive(!infoBox.activeSelf);
    }
    private void InfoBackClick()
    {
        infoBox.SetActive(false);
    }

    private void ShowError(string message)
    {
        errorText.text = message;
        errorText.gameObject.SetActive(true);
    }
}
