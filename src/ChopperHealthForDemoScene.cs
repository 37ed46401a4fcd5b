/*
 * Handles a crash and the hand-off from the chopper back to the on-foot player. A hard collision
 * turns off flight control, spawns an explosion and starts a delayed restart coroutine. After the
 * delay, the chopper's cameras, propellers, exhausts and Maverick's control components are
 * switched off, and the UI and player are switched on. The chopper is then frozen, moved back to
 * its start pose, and released two seconds later with Fire1 switched on.
 */
using UnityEngine;
using System.Collections;

public class ChopperHealthForDemoScene : MonoBehaviour {

	/// <summary>
	/// Recorded once in Start; every restart moves the chopper back here.
	/// </summary>
	Vector3 chopperSpawnLocation;
	public GameObject detonationPrefab;

	/// <summary>
	/// Set by DestroyChopper and cleared at the end of RestartChopper; the coroutine does nothing
	/// unless it is set.
	/// </summary>
	bool restartingNow;

    public GameObject Fire1;
    public GameObject Bootcampexit;
    public GameObject Maverick;

    public GameObject TRDCamera;
    public GameObject CockpitCamera;

    public GameObject Exhausts;

    public GameObject SpinningPropellers;
    public GameObject MainPropeller;
    public GameObject Tail_Propellers;

    public GameObject Player;
    public GameObject Weather;
    public GameObject RootUI;


    // Use this for initialization
    void Start()
    {
        Cursor.visible = false;
        chopperSpawnLocation = transform.position;

        
    }

    //Take some damage
    void OnCollisionEnter(Collision col)
    {
        // Impact speed threshold: a relative speed of 30 destroys the chopper, while exactly 25
        // does not.
        if (col.relativeVelocity.magnitude > 25)
        {
            //restart chopper
            DestroyChopper();
        }
    }

    void DestroyChopper()
    {
        restartingNow = true;

        // Stops flight input from steering the chopper while it explodes.
        GetComponent<ChopperController>().enabled = false;


        //detonate!
        Instantiate(detonationPrefab, transform.position, transform.rotation);




        //Start coroutine and go to player start spawnpoint             
        StartCoroutine(RestartChopper(2));


    }


    /// <summary>
    /// Waits timer seconds before the hand-off, then two more before physics resumes, so a call
    /// with 2 takes about four seconds in all.
    /// </summary>
    IEnumerator RestartChopper(float timer)
    {
        if (restartingNow)
        {
            //wait for the explosion to be visible
            yield return new WaitForSeconds(timer);

            var willBeParent = Maverick.transform;

            Player.transform.parent = willBeParent;


            if (willBeParent)
            {
                Bootcampexit.SetActive(false);
                TRDCamera.SetActive(false);
                CockpitCamera.SetActive(false);

                SpinningPropellers.SetActive(false);
                Exhausts.SetActive(false);

                GameObject.Find("Maverick").GetComponent<ChopperController>().enabled = false;
                GameObject.Find("Maverick").GetComponent<CameraSwitcerForDemoScene1>().enabled = false;
                GameObject.Find("Maverick").GetComponent<ChopperJoystick>().enabled = false;
                GameObject.Find("Maverick").GetComponent<ChopperHealthForDemoScene>().enabled = false;

                RootUI.SetActive(true);



                //starting align of player
                Player.SetActive(true);

                Player.transform.parent = null;

                Weather.transform.parent = Player.transform;

            }

            // Kinematic so physics leaves the body alone while it is teleported and held.
            GetComponent<Rigidbody>().isKinematic = true;
            transform.position = chopperSpawnLocation;
            // Restores an upright pose regardless of how the chopper crashed.
            transform.rotation = Quaternion.identity;
            yield return new WaitForSeconds(2);

            //turn chopper back on
            GetComponent<Rigidbody>().isKinematic = false;

            restartingNow = false;
            Fire1.SetActive(true);
        }
    }

    void OnTriggerEnter(Collider collider) {


        if (collider.transform.tag != "WaterLevel" && collider.transform.tag == "OutOfBounds") {

        }
    }

}
