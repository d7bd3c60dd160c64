using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
//We need this to send post request to the website
using UnityEngine.Networking;
using TMPro;
// need this to send input field objects to menus
using UnityEngine.Events;

    public class MainMenu : MonoBehaviour
    {
        // need to be public and static to continue transmission of this data
        // to the character.
        // this static name passes to the character so its just a global field.
        public static string Username;

        public GameObject RegistrationScreen;
        public GameObject LoginScreen;
        public TMP_InputField regNameField;
        public TMP_InputField regPasswordField;
        public TMP_InputField loginNameField;
        public TMP_InputField loginPasswordField;

        void Awake()
        {
            // The login field is focused at start so the user can type without clicking.
            SetInputFieldActive(loginNameField);
        }

        // input manager system will work here!
        // both tab and return and login systems will work here.
        // if you just checked user input manager here,
        // there is no problem with client and server
        void Update()
        {
            // This polls every frame because GetKeyDown is only true on the frame the key goes
            // down.
            InputManager();
        }

        #region Input Manager

        void InputManager()
        {
            // Each screen is checked on its own, so if both were active, return would start both
            // register and login.
            if (RegistrationScreen.activeSelf == true)
            {
                // use network manager for server and client, no need to separate your code now
                if (regNameField.isFocused && Input.GetKeyDown("tab"))
                {
                    SetInputFieldActive(regPasswordField);
                }

                if (regPasswordField.isFocused && Input.GetKeyDown("tab"))
                {
                    SetInputFieldActive(regNameField);
                }

                // Return submits whenever this screen is active, even if no field has focus.
                if(Input.GetKeyDown("return"))
                {
                    CallRegister();
                }
            }


            

            if (LoginScreen.activeSelf == true)
            {
            if (loginNameField.isFocused && Input.GetKeyDown("tab"))
            {
                SetInputFieldActive(loginPasswordField);
            }

            if (loginPasswordField.isFocused && Input.GetKeyDown("tab"))
            {
                SetInputFieldActive(loginNameField);
            }

            if (Input.GetKeyDown("return"))
            {
                CallLogin();
            }
        }
        }
        #endregion

        // Screen Buttons
        public void GoToRegistration()
        {
            // Clear both screens first so only the chosen one stays visible.
            SetAllInactive();
            SetActiveScreen(RegistrationScreen);
            // Set new input field since this is another object after the enter
            // key is pressed.
            SetInputFieldActive(regNameField);
        }

        public void GoToLogin()
        {
            SetAllInactive();
            SetActiveScreen(LoginScreen);
            SetInputFieldActive(loginNameField);
        }


        // Use this instead of registration, its a coroutine!
        public void CallRegister()
        {
            // Names under 5 characters or passwords under 8 never reach the server. The check
            // counts characters and ignores whitespace.
            if (regNameField.text.Length >= 5 && regPasswordField.text.Length >= 8)
            {
                StartCoroutine(RegisterAccount());
            } else
            {
                Debug.Log("Sorry you need a minimum username of 5 characters and your password needs to be 8 characters long");
            }
        }

        IEnumerator RegisterAccount()
        {
            WWWForm form = new WWWForm();
            form.AddField("Username", regNameField.text);
            form.AddField("Password", regPasswordField.text);

            using (UnityWebRequest www = UnityWebRequest.Post("http://" + Host.host + "/sqlconnect/register.php", form))
            {
                yield return www.SendWebRequest();
                // response 1 is the reply from the register file
                // the register file nicely responds 0 if a user
                // has been registered aka everything went all right
                // this is a reliable way to compare if a user was registered
                // without using a duplicate key from the mysql database
                // which would not respond back any information at all!
                if (www.downloadHandler.text == "0")
                {
                    Debug.Log("User Created Successfully");
                    // On success the user is sent back to the login screen with its name field
                    // focused.
                    GoToLogin();
                }
                else
                {
                    Debug.Log("User creation failed. Error#" + www.downloadHandler.text);
                }
            }
        }
        // Passes input fields to the server
        public void CallLogin()
        {
            StartCoroutine(Login());
        }

        IEnumerator Login()
        {
            WWWForm form = new WWWForm();
            form.AddField("Username", loginNameField.text);
            form.AddField("Password", loginPasswordField.text);
            // this will send true or false to the users statement to the server which
            // will register the player as connected or not
            form.AddField("ConnectedToServer", "FALSE");


            // using block has a signature that requires www to be used once
            // and used wherever this is called, tells c# to dispose of your www class
            // when this block of code has ended. Catches exceptions too!
            using (UnityWebRequest www = UnityWebRequest.Post("http://" + Host.host + "/sqlconnect/login.php", form))
            {

                yield return www.SendWebRequest();
                // will return the id or the error messages 
                // be aware of this if digit 0, login true
                // otherwise login fail client, because atleast one digit in the response
                // should atleast return a digit to reorganize your code back on server!

                if (www.downloadHandler.text.Length > 0 && www.downloadHandler.text[0] == '0')
                {
                    // A success reply must hold at least three tab-separated fields, with the
                    // scene name in the third. For example "0\tA\tLevel1" loads "Level1".
                    string[] divide = www.downloadHandler.text.Split('\t');
                    string scene = divide[2];
                    // Set before LoadScene; a static field keeps its value across the scene
                    // change, so the character can read the name afterwards.
                    Username = loginNameField.text;

                    SceneManager.LoadScene(scene);



                } else
                {
                    Debug.Log("User login failed. Error #" + www.downloadHandler.text);
                }
            }
        }

        //Utility functions
        void SetAllInactive()
        {
            RegistrationScreen.SetActive(false);
            LoginScreen.SetActive(false);
        }

        // No need to set all these though in the future we can use a generic menu system!
        void SetActiveScreen(GameObject screen)
        {
            screen.SetActive(true);
        }

        // Quit the application
        public void OnQuitButton()
        {
            Debug.Log("Quitting!");
            Application.Quit(); // quit the application when exe file is built otherwise stop the editor
        }

    // this is generic but needed for buttons, tab and input failed reasons!
    public void SetInputFieldActive(TMP_InputField input)
        {
            // Select alone only highlights the field. ActivateInputField is what lets it take
            // typing right away.
            input.Select(); // select the users game object!
            input.ActivateInputField();
        }

}
