/*
 * Switches rendering among a main camera and twelve tagged per-player battle cameras, tracking the
 * enabled one in the static ActiveCamera. Start records the main camera as active. Once
 * Game.isCameraReady is true, Update calls Initialize every frame, but the tag lookups run only
 * once. OnCamera, OpenMain and the OpenIntermission coroutine then switch views by disabling the
 * current camera, enabling the next and storing it as ActiveCamera. Each of these, and
 * CloseIntermission, returns early until Initialize has finished.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class CameraController : MonoBehaviour
{
      /// <summary>
      /// Static, so any script can reach it; set only by Main.
      /// </summary>
      [NonSerialized]
      public static CameraController Manager;
      /// <summary>
      /// Shared across instances; every switch reads it to turn off the previous view, so it must
      /// point at the camera that is currently enabled.
      /// </summary>
      [NonSerialized]
      public static Camera ActiveCamera;
      /// <summary>
      /// Null until Initialize assigns it from its tagged object.
      /// </summary>
      private Camera P1Attack1Cam;
      private Camera P1Attack2Cam;
      private Camera P1Attack3Cam;
      private Camera P1BreakCam;
      private Camera P1IntroCam;
      private Camera P1SpecialCam;
      private Camera P2Attack1Cam;
      private Camera P2Attack2Cam;
      private Camera P2Attack3Cam;
      private Camera P2BreakCam;
      private Camera P2IntroCam;
      private Camera P2SpecialCam;
      /// <summary>
      /// Set only after all twelve camera lookups succeed; every switching method returns early
      /// while it is false.
      /// </summary>
      private bool Initialized;
      // Camera.main can miss the main camera while it is disabled, so it is kept once found.
      private Camera MainCamera;

      public virtual void Start()
      {
            MainCamera = Camera.main;
            ActiveCamera = MainCamera;
      }
      public virtual void Update()
      {
            // The battle raises isCameraReady once its fighters and their camera rigs are placed.
            if (Game.isCameraReady)
                  Initialize();
      }
      public virtual void Initialize()
      {
            // Update keeps calling this every frame once the game is ready, so the flag limits the
            // tag searches to one pass.
            if (!Initialized)
            {
                  //Player 1
                  P1IntroCam = (Camera)GameObject.FindWithTag("P1Intro").GetComponent(typeof(Camera));
                  // Each lookup needs an object with this tag that has a Camera component, or the
                  // assignment cannot complete.
                  P1Attack1Cam = (Camera)GameObject.FindWithTag("P1Attack1Cam").GetComponent(typeof(Camera));
                  P1Attack2Cam = (Camera)GameObject.FindWithTag("P1Attack2Cam").GetComponent(typeof(Camera));
                  P1Attack3Cam = (Camera)GameObject.FindWithTag("P1Attack3Cam").GetComponent(typeof(Camera));
                  P1BreakCam = (Camera)GameObject.FindWithTag("P1BreakCam").GetComponent(typeof(Camera));
                  P1SpecialCam = (Camera)GameObject.FindWithTag("P1SpecialCam").GetComponent(typeof(Camera));

                  //Player 2
                  P2IntroCam = (Camera)GameObject.FindWithTag("P2Intro").GetComponent(typeof(Camera));
                  P2Attack1Cam = (Camera)GameObject.FindWithTag("P2Attack1Cam").GetComponent(typeof(Camera));
                  P2Attack2Cam = (Camera)GameObject.FindWithTag("P2Attack2Cam").GetComponent(typeof(Camera));
                  P2Attack3Cam = (Camera)GameObject.FindWithTag("P2Attack3Cam").GetComponent(typeof(Camera));
                  P2BreakCam = (Camera)GameObject.FindWithTag("P2BreakCam").GetComponent(typeof(Camera));
                  P2SpecialCam = (Camera)GameObject.FindWithTag("P2SpecialCam").GetComponent(typeof(Camera));

                  Initialized = true;
            }

      }
      /// <summary>
      /// Player selects the 1 or 2 camera set; CameraID 1 to 3 picks an attack camera, 4 the break
      /// camera and 5 the special camera. For example, OnCamera(4, 2) turns off the current view
      /// and turns on P2BreakCam. Any other Player or CameraID leaves the cameras and ActiveCamera
      /// unchanged.
      /// </summary>
      public virtual void OnCamera(int CameraID, int Player)
      {
            if (!Initialized) return;

            switch (Player)
            {
                case 1:
                        switch (CameraID)
                        {
                            case 1:
                                  // The current camera is turned off before the new one is turned
                                  // on and stored, so only the new view stays enabled.
                                  ActiveCamera.enabled = false;
                                  P1Attack1Cam.enabled = true;
                                  ActiveCamera = P1Attack1Cam;
                                  break;
                            case 2:
                                  ActiveCamera.enabled = false;
                                  P1Attack2Cam.enabled = true;
                                  ActiveCamera = P1Attack2Cam;
                                  break;
                            case 3:
                                  ActiveCamera.enabled = false;
                                  P1Attack3Cam.enabled = true;
                                  ActiveCamera = P1Attack3Cam;
                                  break;
                            case 4:
                                  ActiveCamera.enabled = false;
                                  P1BreakCam.enabled = true;
                                  ActiveCamera = P1BreakCam;
                                  break;
                            case 5:
                                  ActiveCamera.enabled = false;
                                  P1SpecialCam.enabled = true;
                                  ActiveCamera = P1SpecialCam;
                                  break;
                        }
                        break;

                case 2:
                        switch (CameraID)
                        {
                            case 1:
                                  ActiveCamera.enabled = false;
                                  P2Attack1Cam.enabled = true;
                                  ActiveCamera = P2Attack1Cam;
                                  break;
                            case 2:
                                  ActiveCamera.enabled = false;
                                  P2Attack2Cam.enabled = true;
                                  ActiveCamera = P2Attack2Cam;
                                  break;
                            case 3:
                                  ActiveCamera.enabled = false;
                                  P2Attack3Cam.enabled = true;
                                  ActiveCamera = P2Attack3Cam;
                                  break;
                            case 4:
                                  ActiveCamera.enabled = false;
                                  P2BreakCam.enabled = true;
                                  ActiveCamera = P2BreakCam;
                                  break;
                            case 5:
                                  ActiveCamera.enabled = false;
                                  P2SpecialCam.enabled = true;
                                  ActiveCamera = P2SpecialCam;
                                  break;
                        }
                        break;
            }
      }
      /// <summary>
      /// Restores the main camera as the only active camera; does nothing before Initialize has run.
      /// </summary>
      public virtual void OpenMain()
      {
            if (!Initialized) return;

            ActiveCamera.enabled = false;
            MainCamera.enabled = true;
            ActiveCamera = MainCamera;
      }
      /// <summary>
      /// Runs as a coroutine: shows the main view for 3 seconds, P1IntroCam for 3 and P2IntroCam
      /// for 3, then returns to the main view, about 9 seconds in all.
      /// </summary>
      public virtual IEnumerator OpenIntermission()
      {
            if (!Initialized) yield break;

            OpenMain();

            yield return new WaitForSeconds(3);
            ActiveCamera.enabled = false;
            ActiveCamera = P1IntroCam;
            P1IntroCam.enabled = true;
            yield return new WaitForSeconds(3);
            // ActiveCamera holds P1IntroCam at this point, so turning it off directly matches the
            // usual switch.
            P1IntroCam.enabled = false;
            ActiveCamera = P2IntroCam;
            P2IntroCam.enabled = true;
            yield return new WaitForSeconds(3);

            OpenMain();
      }
      /// <summary>
      /// Turns off both intro cameras without changing ActiveCamera or enabling the main camera.
      /// </summary>
      public virtual void CloseIntermission()
      {
            if (!Initialized) return;
            P1IntroCam.enabled = false;
            P2IntroCam.enabled = false;
      }
      public virtual void Main()
      {
            // Searches the scene for a CameraController and stores it in the static Manager; logs
            // a message when none is found.
            Manager = (CameraController)FindObjectOfType(typeof(CameraController));

            if (Manager == null)
                  Debug.Log("Could not locate the Camera Manager.");
      }
}
