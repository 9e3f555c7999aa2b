/*
 * activeCount starts at the number of CullSimulation children. A true argument counts a member in
 * and resumes every member. A false argument counts one out and pauses all members when the count
 * reaches zero.
 */
using UnityEngine;

public class SimulationGroup : MonoBehaviour
{
		private CullSimulation[] myGroup;
		private int groupSize;
		private int activeCount;

		// Use this for initialization
		void Awake ()
		{
				myGroup = gameObject.GetComponentsInChildren<CullSimulation> ();
				groupSize = myGroup.Length;
				activeCount = myGroup.Length;
		}

		public void MemberEnteredLeftZone (bool inOut)
		{
				
				if (inOut) {
						activeCount++;
						if (activeCount > 0) {
								foreach (CullSimulation cs in myGroup) {
										cs.playPauseSim (true);
								}
						}
				} else {
						activeCount--;
						if (activeCount == 0) {
								foreach (CullSimulation cs in myGroup) {
										cs.playPauseSim (false);
								}
						}
				}
		}
}
