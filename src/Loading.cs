/*
 * Drives a loading indicator. On start it spreads the circle's children evenly around a ring whose
 * radius is five percent of screen width. A coroutine then plays each child's animation in turn
 * every 0.1 seconds while this object's own animation is playing.
 */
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
        foreach (Transform piece in loadingCircle) {
            // The pieces are rotated from straight up around the z axis. With 8 children, they sit
            // 45 degrees apart.
            float angle = index * (360.0f / loadingCircle.transform.childCount);
            Vector3 dir = ApplyRotationToVector(new Vector3(0, 1), angle);
            piece.position += dir * distance;
            index++;
        };
        StartCoroutine(LoadingAnim());
    }

    Vector3 ApplyRotationToVector(Vector3 vec, float angle) {
        return Quaternion.Euler(0, 0, angle) * vec;
    }

    IEnumerator LoadingAnim() {
        int _pieceIndex = 0;
        while (true) {
            if (GetComponent<Animation>().isPlaying) loadingCircle.transform.GetChild(_pieceIndex).GetComponent<Animation>().Play();
            yield return new WaitForSeconds(0.1f);
            // The index wraps to 0 after the last child.
            _pieceIndex = (++_pieceIndex >= loadingCircle.transform.childCount) ? 0 : _pieceIndex;
        }
    }
}
