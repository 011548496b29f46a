using System;
using System.Linq;
using Microsoft.Xna.Framework;
#if !NETFX_CORE
using Microsoft.Xna.Framework.GamerServices;
#endif
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Storage;

namespace AvatarRailPanic
{
    class LoadHiScoresMenuScreen : MenuScreen
    {
        const bool signedInPlayerProfileRequested = false;

        HiScoreData[] data = null;

        bool signedIn;
        bool GuideShownSignedIn = false;
        bool GuideShownSelectStorage = false;

        int stateLoading = 0;
        IAsyncResult result = null;

        TimeSpan timer = TimeSpan.FromMilliseconds(1000);

        public LoadHiScoresMenuScreen()
            : base("Load HiScores")
        {
            IsPopup = false;
            boxEntries = false;

            positionTitle = new Vector2(0.5f, 0.5f);
            positionEntry = new Vector2(0.5f, 0.5f);
            offsetEntry = new Vector2(0, 200);
            menuTitleVisible = false;
            timer = TimeSpan.FromMilliseconds(1000);

            TransitionOnTime = TimeSpan.FromSeconds(0.8);
            TransitionOffTime = TimeSpan.FromSeconds(0.8);
            data = new HiScoreData[HiScoresSaveLoad.MaxHiScore];
        }

        public override void LoadContent()
        {
            HiScoresSaveLoad.Init();
            stateLoading = 0;
        }

        public override void HandleInput(InputState input, GameTime gameTime)
        {
        }

        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            switch (stateLoading)
            {
                case 0:
                    {
                        GuideShownSignedIn = false;
                        GuideShownSelectStorage = false;
                        signedIn = false;
                        stateLoading++;
                        break;
                    }
                case 1:
                    {
                        if (Guide.IsVisible)
                        {
                            break;
                        }
                        stateLoading++;
                        break;
                    }
                case 2:
                    {
                        try
                        {
                            if (Gamer.SignedInGamers[(int)ControllingPlayer.Value] != null)
                            {
                                signedIn = true;
                                stateLoading++;
                            }
                            else
                            {
                                stateLoading++;
                            }
                        }
                        catch
                        {
                            stateLoading++;
                        }
                        break;
                    }
                case 3:
                    {
                        stateLoading++;
                        break;
                    }
                case 4:
                    {
                        // Once the player selects a device, there are then some basic things the application must do. First, check if the device is still attached as the player might have changed their mind and unplugged their drive before returning, if the device was removed simply make StorageDevice null again and move on.
                        if (ScreenManager.storageDevice != null && !ScreenManager.storageDevice.IsConnected)
                        {
                            ScreenManager.storageDevice = null;
                        }

                        stateLoading++;
                        break;
                    }
                case 5:
                    {
                        if (Guide.IsVisible)
                        {
                            break;
                        }
                        stateLoading++;
                        break;
                    }
                case 6:
                    {
                        if (ScreenManager.storageDevice == null)
                        {
                            // Safely ignore drawing onto the game - we are using the Guide.IsVisible method to detect when we are in it
                            // but not when the in-game showStorageDeviceSelector() function has taken over
                            if (GuideShownSelectStorage || Guide.IsVisible)
                            {
                            }
                            else
                            {
                                GuideShownSelectStorage = true;
                                if (signedIn)
                                    result = StorageDevice.BeginShowSelector(ControllingPlayer.Value, null, null);
                                else
                                    result = StorageDevice.BeginShowSelector(null, null);

                                stateLoading++;
                            }
                            break;
                        }
                        else
                        {
                            stateLoading++;
                            break;
                        }
                    }
                case 7:
                    {
                        if (GuideShownSelectStorage)
                        {
                            if (!result.IsCompleted)
                            {
                                // Safely ignore drawing onto the game - we are using the Guide.IsVisible method to detect when we are in it
                                // but not when the in-game showStorageDeviceSelector() function has taken over
                            }
                            else
                            {
                                try
                                {
                                    ScreenManager.storageDevice = StorageDevice.EndShowSelector(result);
                                    if (ScreenManager.storageDevice != null && ScreenManager.storageDevice.IsConnected)
                                    {
                                        stateLoading++;
                                    }
                                    GuideShownSelectStorage = false;
                                }
                                catch
                                {
                                    HiScoresSaveLoad.Init();
                                    ScreenManager.storageDevice = null;
                                    GuideShownSelectStorage = false;
                                }
                            }
                        }
                        else
                        {
                            stateLoading++;
                        }
                        break;
                    }
                case 8:
                    {
                        //While we are still loading we cannot be sure the storage device actually still exists, as the user may have accidentally disconnected it: you must therefore check that the device is still available also.
                        if (ScreenManager.storageDevice != null)
                        {
                            if (!HiScoresSaveLoad.Loaded())
                            {
                                HiScoresSaveLoad.Load(ScreenManager.storageDevice);
                                stateLoading++;
                            }
                        }
                        else
                        {
                            stateLoading++;
                        }
                        break;
                    }
                case 9:
                    {
                        ScreenManager.hiScores = HiScoresSaveLoad.GetDataLoaded();
                        if (ScreenManager.storageDevice != null)
                        {
                            // If the load save operation was successfuly, then add MainMenuScreen screen to the game's screen stack
                            LoadingScreen.Load(ScreenManager, false, null, new BackgroundScreen(), new MainMenuScreen());
                        }
                        else
                        {
                            LoadingScreen.Load(ScreenManager, false, null, null, new NoDeviceSelectedMenuScreen());
                        }
                        stateLoading++;
                        break;
                    }
                case 10: // Menu
                    break;
            }
        }

        public override void UnloadContent()
        {
            data = null;
        }
    }
}
