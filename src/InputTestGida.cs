/*
 * Keypad window for entering a digit string held as gida and for toggling a test-server
 * preference, both kept in PlayerPrefs under TEST_RESTORE keys. Start restores the saved string
 * and toggle state. The digit buttons append to the string, and the default button saves it before
 * closing.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputTestGida : UIInteractiveWindow
{
    public UITextButton[] digitButtons;
    public TextMesh gidaText;
    public UIDualStateButton testSetverButton;
    public UITextButton clearButton;

    private string gida = "0";
    private bool use_test_server = false;

    protected override void Start()
    {
        base.Start();

        this.force_close_overlay = true;

        this.gidaText.text = "0";
        this.gida = "0";

        /// REstore original data.
        if (PlayerPrefs.GetString("TEST_RESTORE_GIDA") != string.Empty)
        {
            // A saved non-empty value replaces the initial "0".
            this.gida = PlayerPrefs.GetString("TEST_RESTORE_GIDA");
            this.gidaText.text = gida;
        }
        this.use_test_server = false;
        if (PlayerPrefs.GetString("TEST_RESTORE_USE_TEST_SERVER") == "true")
        {
            this.use_test_server = true;
        }

        testSetverButton.OnPress += SetTestSetver;
        defaultButton.OnPress += SetGida;

        if (this.use_test_server)
        {
            testSetverButton.SetState(UIDualStateButton.State.Down);
        }
        else
        {
            testSetverButton.SetState(UIDualStateButton.State.Up);
        }

        // Each button appends its digit, so pressing 1 then 2 right after start shows "012".
        digitButtons[0].OnPress += () => { EnterNumber("0"); };
        digitButtons[1].OnPress += () => { EnterNumber("1"); };
        digitButtons[2].OnPress += () => { EnterNumber("2"); };
        digitButtons[3].OnPress += () => { EnterNumber("3"); };
        digitButtons[4].OnPress += () => { EnterNumber("4"); };
        digitButtons[5].OnPress += () => { EnterNumber("5"); };
        digitButtons[6].OnPress += () => { EnterNumber("6"); };
        digitButtons[7].OnPress += () => { EnterNumber("7"); };
        digitButtons[8].OnPress += () => { EnterNumber("8"); };
        digitButtons[9].OnPress += () => { EnterNumber("9"); };
        clearButton.OnPress += ClearGida;
    }

    public void SetGida()
    {
        // An empty string, as left by ClearGida, is not saved, so the earlier stored value and
        // flag remain; the window closes either way.
        if (this.gida != string.Empty)
        {
            PlayerPrefs.SetString("TEST_RESTORE_GIDA", this.gida);
            PlayerPrefs.SetString("TEST_RESTORE_DATA", "true");
        }
        this.StartClosing();
    }

    public void SetTestSetver()
    {
        // The preference is written at once on every toggle, not when the window is confirmed.
        this.use_test_server = !this.use_test_server;

        if (this.use_test_server)
        {
            PlayerPrefs.SetString("TEST_RESTORE_USE_TEST_SERVER", "true");
            testSetverButton.SetState(UIDualStateButton.State.Down);
        }
        else
        {
            PlayerPrefs.SetString("TEST_RESTORE_USE_TEST_SERVER", "false");
            testSetverButton.SetState(UIDualStateButton.State.Up);
        }
    }

    public void EnterNumber(string number)
    {
        this.gida = this.gida + number;
        this.gidaText.text = this.gida;
    }

    public void ClearGida()
    {
        this.gida = string.Empty;
        this.gidaText.text = string.Empty;
    }
}
