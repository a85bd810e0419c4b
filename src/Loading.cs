using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Loading : MonoBehaviour {
    [SerializeField] private Text loadingText;
    [SerializeField] private Transform loadingCircle;
    float distance;

    public void SetText(string _text) {
        loadingText.text = _text;
    }

    void Start() {
        distance = Screen.width * 0.05f;
        int index = 0;
        foreach (Transform i in loadingCircle) {
            float angle = index * (360.0f / loadingCircle.transform.childCount);
            Vector3 src = ApplyRotationToVector(new Vector3(0, 1), angle);
            Vector3 finalPos = i.transform.position +src * distance;
            i.position = finalPos;
            index++;
        };
        StartCoroutine(LoadingAnim());
    }

    Vector3 ApplyRotationToVector(Vector3 vec, float angle) {
        return Quaternion.Euler(0, 0, angle) * vec;
    }

    IEnumerator LoadingAnim() {
        int _piecesAmout = 0;
        while (true) {
            if (GetComponent<Animation>().isPlaying) loadingCircle.transform.GetChild(_piecesAmout).GetComponent<Animation>().Play();
            yield return new WaitForSeconds(0.1f);
            _piecesAmout = (++_piecesAmout >= loadingCircle.transform.childCount) ? 0 : _piecesAmout;
        }
    }
}
