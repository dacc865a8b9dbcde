using UnityEngine;

/// <summary>
/// A damped spring on the x and z euler angles, with y held at its starting value. It disables
/// itself once the force dies out, and WobbleCar re-enables it.
/// </summary>
public sealed class CarWobble : MonoBehaviour
{
    public bool lockZaxis = false;
    public bool lockXaxis = false;
    public bool localrotation = false;

    public float dampeningForce = 1.2f;	//define how heavy the car is
    public float reboundForce = 12.0f;	//define the spring constant
    public float hitForce = 0.5f;	    //define how much the hit is "amplified", you could use elements like distance or relative velocity if you want
    public float wobble = 0.1f;		//define a semi-random factor for the wobble, you could change this into "2 * Random.value - 1" for odd number of suspensions or use deterministic algorithms to calculate it instead

    private Vector2 initialRot;		// my car's starting rotation
    private Vector2 currentRot;	// my car current rotation
    private float currentYRot; // Stored independently, as it's not used in the calculation
    private Vector2 rotationForce; // this defines to which axes the force shall be appended and how much, this could be intensified by moving the center of mass to whatever value, z axis works the way I wouldn't jump forward, but I'd rather jump somewhere aside, that's why x axis rocks
    private float runningTime;

    void Start()
    {
        if (!localrotation)
        {
            currentYRot = transform.rotation.eulerAngles.y;
            initialRot.Set(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.z);
        }
        else
        {
            currentYRot = transform.localRotation.eulerAngles.y;
            initialRot.Set(transform.localRotation.eulerAngles.x, transform.localRotation.eulerAngles.z);
        }
        currentRot = initialRot;
        rotationForce.Set(0.0f, 0.0f);
        runningTime = 0.0f;

        // Clamped to at least 1 so that dividing each step never grows the force.
        dampeningForce = Mathf.Max(dampeningForce, 1.0f);
    }

    // Update is called once per frame
    void Update()
    {
        // Stops near zero. This check also covers the exact-zero case below.
        if (rotationForce.magnitude < 0.0001f)
        {
            enabled = false;
            return;
        }
        if (rotationForce.Equals(Vector2.zero))
        {
            enabled = false;
            return;
        }

        runningTime += Time.deltaTime;
        // this may look smoother if I calculate it for t-1, t and t+1 and use the average value
        while (runningTime > 0.0f)
        {
            // Fixed 1/60 s steps run until the accumulator drops to zero or below, and the
            // overshoot carries into the next frame. For example, 0.04 s gives three steps and
            // leaves -0.01.
            runningTime -= (1.0f / 60.0f);
            float fTimeFrame = (1.0f / 60.0f);
            const float fTimeScale = 1.0f;
            // Force is applied as degrees per step and is not scaled by step time.
            currentRot += rotationForce * fTimeScale;
            Vector2 addedForce = reboundForce * (currentRot - initialRot);
            rotationForce -= addedForce * fTimeFrame;

            // With dampeningForce 1.2, force shrinks to about 0.83 of its value each step.
            rotationForce /= dampeningForce * fTimeScale;
        }

        // lockZaxis pins the x euler angle and lockXaxis pins the z one.
        if (lockZaxis)
        {
            currentRot.x = initialRot.x;
        }
        if (lockXaxis)
        {
            currentRot.y = initialRot.y;
        }

        if (!localrotation)
            transform.rotation = Quaternion.Euler(currentRot.x, currentYRot, currentRot.y);
        else
            transform.localRotation = Quaternion.Euler(currentRot.x, currentYRot, currentRot.y);
    }

    // place this function somewhere in your script in the scope of a monobehaviour
    void WobbleCar(HitInfo hitInfo)
    {
        Vector3 v3AttackerForward = hitInfo.attackingObject.transform.forward;
        // do something with hitDirection to calculate your force and direction for the wobble here
        float r = Random.Range(wobble, -wobble);
        // The car's yaw converted from degrees to radians.
        float angle = 0.017453292f * transform.rotation.eulerAngles.y;
        float gamma = Mathf.Atan2(v3AttackerForward.x + r, v3AttackerForward.z + r);
        float wizzleAngle = gamma - angle + (Mathf.PI / 2.0f);	// why am I adding 90 degree here? x should be to back, z to the right, no need to interfer with the second suspension
        Vector2 nukeForce;
        nukeForce.x = hitForce * Mathf.Sin(wizzleAngle);
        nukeForce.y = hitForce * Mathf.Cos(wizzleAngle);
        // Added to any existing force, so repeated hits stack.
        rotationForce += nukeForce;

        enabled = true;
    }
}
