/*
 * Plays music on the first AudioSource and one-shot clips on the second, gated by the "music" and
 * "sfx" preferences; each public method takes at most one string, so each can be called through
 * SendMessage.
 */
using UnityEngine;

public class audioController : MonoBehaviour {
	public AudioClip stageTheme, doorFoundTheme, blast, powerup, allClear, gameover, stageover;
	
	AudioSource myAudio, myClipAudio;
	
	int playMusic=1, playSFX = 1;
	
	// Use this for initialization
	void Start () {
		// A missing key reads as 0, which turns that sound off and replaces the field default of
		// 1.
		playMusic = PlayerPrefs.GetInt("music");
		playSFX = PlayerPrefs.GetInt("sfx");
		// Needs two AudioSource components on this object: index 0 for music and index 1 for
		// clips.
		AudioSource[] myAudios = GetComponents<AudioSource>();
		myAudio = myAudios[0];
		myAudio.clip=stageTheme;
		myClipAudio = myAudios[1];
		if(playMusic == 1) {
			myAudio.Play();
		}
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public void changeAudioToDoor() {
		myAudio.Stop();
		if(playMusic == 1) {
			myAudio.clip=doorFoundTheme;
			myAudio.Play();
		}
	}

	public void playClip(string clip) {
		if(myClipAudio.isPlaying) {
			myClipAudio.Stop();
		}
		// An unmatched name replays whatever clip was set last.
		if(playSFX == 1) {
			if(clip=="blast")
			{
				myClipAudio.clip=blast;
			} else if(clip=="powerup") {
				myClipAudio.clip=powerup;
			} else if(clip=="allClear") {
				myClipAudio.clip=allClear;
			}
			myClipAudio.Play();
		}
	}
	
	public void playAudio(string clip) {
		if(myClipAudio.isPlaying) {
			myClipAudio.Stop();
		}
		// These clips follow the music setting, not the sfx one.
		if(playMusic == 1) {
			if(clip=="gameover") {
				myClipAudio.clip=gameover;
			} else if(clip=="stageover") {
				myClipAudio.clip=stageover;
			}
			myClipAudio.Play();
		}
	}
	
	public void pause() {
		if(myAudio.isPlaying) {
			myAudio.Pause();
		}
	}
	
	public void resume() {
		if(!myAudio.isPlaying && playMusic == 1) {
			// UnPause continues the track from the point where pause stopped it.
			myAudio.UnPause();
		}
	}
	
	public void stop() {
		if(myAudio.isPlaying) {
			myAudio.Stop();
		}
	}
}
