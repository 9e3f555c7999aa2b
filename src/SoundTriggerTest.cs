/*
 * Plays clips on one AudioSource, copying each Clip's volume and loop flag onto it. playClip picks
 * by index from soundBytes. The two random methods draw from one soundFXList in sounds, either
 * uniformly or by weight.
 */
using UnityEngine;

public class SoundTriggerTest : MonoBehaviour {
	public AudioSource source;
	[System.Serializable]
	public class Clip
    {
        public AudioClip clip;
        public float weight;
        public bool loop;
		public float volume = 1;

		public Clip(AudioClip clip, float weight)
        {
            this.clip = clip;
            this.weight = weight;
        }
		
		/// <summary>
		/// Without an explicit weight a clip gets 0.5.
		/// </summary>
		public Clip (AudioClip clip)
		{
			this.clip = clip;
			weight = 0.5f;
		}
    }

	
	[System.Serializable]
	public class soundFXList
	{
		public Clip[] soundFX;

		public soundFXList(Clip[] sounds)
		{
			soundFX = sounds;
		} 
	}

	public soundFXList[] sounds;

	public int numClips = 5;
	public Clip[] soundBytes = new Clip[3];

	void Update () {
	
	}

	void playClip(int number)
	{
		source.clip = soundBytes [number].clip;

		if (source.clip == soundBytes [number].clip) {

			source.volume = soundBytes [number].volume;

			if (soundBytes [number].loop) {
				source.loop = true;
				source.Play ();
			} else {
				source.loop = false;
				source.Play ();
			}
		}
	}

	void playRandomClipEqWeight(int listNumber)
	{
		Clip[] clips = sounds [listNumber].soundFX;

		// The integer overload excludes the upper bound, so the index stays within the array.
		int randomPick = Random.Range (0, clips.Length);

		source.clip = clips [randomPick].clip;

		if (source.clip == clips [randomPick].clip) {

			source.volume = clips [randomPick].volume;
		
			if (clips [randomPick].loop) {
				source.loop = true;
				source.Play ();
			} else {
				source.loop = false;
				source.Play ();
			}
		}
	}

	/// <summary>
	/// Each clip owns the interval between the running weight sums before and after it, and the
	/// clip whose interval holds the roll plays. With weights 0.3 and 0.7 and a roll of 0.5, clip 1
	/// (0.3 to 1.0) plays. If the weights sum to less than the roll, nothing plays.
	/// </summary>
	void playRandomClip(int listNumber)
	{

		 Clip[] clips = sounds [listNumber].soundFX;
 		 float randomRoll = Random.Range (0f, 1f);
	
   		 float min = 0;

		for (int i = 0; i < clips.Length; ++i) {
	
			if (randomRoll > min) {
				min += clips [i].weight;

				if (randomRoll < min) {

					source.clip = clips [i].clip;

					if (source.clip == clips [i].clip) {

						source.volume = clips [i].volume;

						if (clips [i].loop) {
							source.loop = true;
							source.Play ();
						} else {
							source.loop = false;
							source.Play ();
						}
					}
				}
			}
		}
	}
}
