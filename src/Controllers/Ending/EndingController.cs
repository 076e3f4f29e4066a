/*
 * Plays the ending BGM when the view loads, then scrolls the staff roll upward every frame, at 40
 * units per second or 800 once skip is pressed, until its local y reaches -200. It then shows the
 * end button, after a 3 second pause unless skipping, and loads the Bootstrap scene 30 seconds
 * later unless the button is clicked first.
 */
using System.Collections;
using MyEngine;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace SOLLAZO.Controllers.Ending {
public class EndingController : Controller {
    [SerializeField] Transform staffRoll;
    [SerializeField] GameObject endButton;

    bool finished;

    bool isSkip;

    public override IEnumerator OnViewLoaded(ViewContext viewContext) {
        // Bgm
        SoundService.Instance.PlayBgm("GGJ2021_BGM02");
        yield break;
    }

    void Update() {
        if (finished) {
            return;
        }

        var pos = staffRoll.localPosition;
        if (isSkip) {
            pos.y += 800 * Time.deltaTime;
        } else {
            pos.y += 40 * Time.deltaTime;
        }
        staffRoll.localPosition = pos;

        if (pos.y < -200) {
            return;
        }

        StartCoroutine(FinishScroll());
    }

    IEnumerator FinishScroll() {
        // Set first so that Update stops moving the roll and starts this coroutine only once.
        finished = true;
        if (!isSkip) {
            yield return new WaitForSeconds(3f);
        }

        endButton.SetActive(true);

        yield return new WaitForSeconds(30.0f);

        OnClickEndButton();
    }

    public void OnClickSkipButton() {
        isSkip = true;
    }

    public void OnClickEndButton() {
        SceneManager.LoadScene("Bootstrap");
    }

    public class Context : ViewContext {
    }
}
}
