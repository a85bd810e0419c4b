/*
 * Runs the client's startup connection attempt. In a non-batch build, Start launches a coroutine
 * that plays the loading animation, waits 3.5 seconds, and starts the Mirror client. After a
 * further 4 seconds it stops the animation, shows a failure message and re-enables the join
 * button.
 */
using Mirror;
using System.Collections;
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    [SerializeField] NetworkManager networkManager = default;

    [SerializeField] Loading loading = default;

    [SerializeField] GameObject joinButton = default;

    private void Start()
    {      
        if (Application.isBatchMode) Debug.Log("--- Server build --- ");
        else
        {
            Debug.Log("--- Client Build --- ");
            JoinServer();
        }

    }

    public void JoinServer()
    {
        StartCoroutine(ConntectToServer());
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public IEnumerator ConntectToServer()
    {
        // Playing only when idle keeps a repeated join from restarting the animation.
        if (!loading.GetComponent<Animation>().isPlaying)
        {
            loading.GetComponent<Animation>().Play();
        }

        yield return new WaitForSeconds(3.5f);

        networkManager.StartClient();

        // Nothing checks the connection state, so the failure text appears unless the coroutine is
        // stopped first.
        yield return new WaitForSeconds(4f);

        loading.GetComponent<Animation>().Stop();
        loading.SetText("Can't connect to the Server");
        joinButton.SetActive(true);
    }
}
