/*
 * Gives UI events named entry points that play states on the hands' Animator and set triggers on
 * the logo's Animator. Both Animators are fetched in Start, so these methods only work once Start
 * has run.
 */
using UnityEngine;

public class LogoAnimationScript : MonoBehaviour {
	public GameObject hands;
	public GameObject logo;
	Animator HandsAnim;
	Animator EyesAnim;
	void Start () {
		HandsAnim = hands.GetComponent<Animator> ();
		EyesAnim = logo.GetComponent<Animator> ();
	}

	public void HandsOn(){
		HandsAnim.Play ("HandsOnEyesAnimation");
	}
	public void HandsOff(){
		HandsAnim.Play ("HandsOffEyesAnimation");
	}
	public void HandsIdle(){
		HandsAnim.Play ("HandsIdleAnimation");
	}
	public void EyesIdle(){
		EyesAnim.SetTrigger ("StopAnimate");
	}
	public void EyesAnimation(){
		EyesAnim.SetTrigger ("AnimateEye");
	}
}
