/*
 * Moves a burst of particles for a hail projectile's splash by overwriting each particle's
 * position and 3D rotation on every tick from HailTickManager. Initialize must run first. It
 * detaches the object, sizes the per-particle arrays to maxParticles and emits the first burst's
 * maxCount. It also gives each particle a random start offset within startRadius, a random end
 * offset within finalRadius, a shake flag and a yaw toward its landing point. UpdateTicks then
 * moves each particle from its start offset to its end offset around the object's current position
 * over totalTime. After that the particles hold position, and flagged ones wobble with a fading
 * sine.
 */
using UnityEngine;

[RequireComponent (typeof(ParticleSystem))]
[ExecuteInEditMode]
public class FXHailParticleSplash : MonoBehaviour
{
    [HideInInspector]
    public Vector3 targetPosition = Vector3.zero;
    /// <summary>
    /// Initialize raises values at or below Mathf.Epsilon to 0.1, so the t / totalTime divisions
    /// never divide by zero.
    /// </summary>
    [HideInInspector]
    public float totalTime;
    [HideInInspector]
    public float finalRadius = 2f;
    /// <summary>
    /// Radius of the random spread of particle start offsets around the emitter.
    /// </summary>
    public float startRadius;
    public float DebugTargetRadius = 2f;
    
    /// <summary>
    /// When set, finalRadiusOverride replaces the radius passed to Initialize.
    /// </summary>
    public bool overrideFinalRadius;
    
    public float finalRadiusOverride = 1f;
    public bool canShake = true;
    public float shakeAmplitude = 4f;
    public float shakeFrequency = 50f;
    public float shakeTotalTime = 1f;
    /// <summary>
    /// Added to shakeTime once per settled tick, independent of dt. With the defaults (total 1 and
    /// this interval), the shake fades to nothing after about 30 ticks.
    /// </summary>
    public float shakeTimeInterval = 0.033333335f;
    /// <summary>
    /// Percent chance, from 0 to 100, that a particle is flagged to shake.
    /// </summary>
    public int shakeProbability = 50;
      
    /// <summary>
    /// Only the y component is used, adding rotationSpeed.y * currentTime degrees of yaw.
    /// </summary>
    public Vector3 rotationSpeed = Vector3.zero;

    ParticleSystem ps;
    ParticleSystem.Particle[] p;
    Vector3[] finalRadiusPosition;
    Vector3[] startRadiusPosition;
    bool[] canShakeArray;
    Vector3[] arrowDirection;
    Vector3[] arrowVariance;
    [HideInInspector]
    public Transform projectileTransform;
    float currentTime = 0;
    bool initialized;
    float shakeTime = 0;

    Vector3 srcPosition = Vector3.zero;
    Vector3 initialUpVelocity = Vector3.zero;

    /// <summary>
    /// Returns a point that moves linearly from srcPosition to finalPos while rising on a parabola
    /// that starts and ends at height 0. Since initialUpVelocity.y is -4.9*T, subtracting bound
    /// adds 4.9*t*(T - t) to y. Example: with T = 2 the peak is 4.9 at t = 1. Values of t past
    /// totalTime are clamped to the landing point.
    /// </summary>
    private Vector3 CalculatePosition(float t, Vector3 finalPos)
    {
        if (t >= totalTime)
        {
            t = totalTime;
        }

        Vector3 pos = Vector3.Lerp(srcPosition, finalPos, t / totalTime);

        // Z = Zo + Voz * t + 0.5 * g * t * t
        Vector3 bound = (initialUpVelocity * t - 0.5f * new Vector3(0f, -9.8f, 0f) * t * t);

        pos -= bound;

        return pos;
    }

    /// <summary>
    /// Because of ExecuteInEditMode this also runs in the editor. Nothing is registered if
    /// HailTickManager does not exist yet when the object is enabled.
    /// </summary>
    public void OnEnable ()
    {
        if (HailTickManager.Instance != null)
        {
            HailTickManager.Instance.RegisterTickUpdate(UpdateTicks);
        }
    }

    public void OnDisable ()
    {
        if (HailTickManager.Instance != null)
        {
            HailTickManager.Instance.UnregisterTickUpdate(UpdateTicks);
        }
    }

    /// <summary>
    /// Must run before ticks do anything, because UpdateTicks returns early until initialized is
    /// set. trans must stay valid, since its rotation drives every particle's pitch.
    /// </summary>
    public void Initialize(Transform trans, Vector3 target, float total, float r)
    {
        projectileTransform = trans;
        // Unparented so the splash stays in place in world space instead of following the
        // projectile.
        transform.SetParent(null);
        ps = gameObject.GetComponent<ParticleSystem>();

        currentTime = 0;
        p = new ParticleSystem.Particle[ps.main.maxParticles];
        finalRadiusPosition = new Vector3[ps.main.maxParticles];
        startRadiusPosition = new Vector3[ps.main.maxParticles];
        canShakeArray = new bool[ps.main.maxParticles];
        arrowDirection = new Vector3[ps.main.maxParticles];

        srcPosition = gameObject.transform.position;
        // Flattened to ground height; y = 0 is the base of the arc.
        srcPosition.y = 0;
        targetPosition = target;
        totalTime = total;
        finalRadius = r;

        if (overrideFinalRadius)
        {
            finalRadius = finalRadiusOverride;
        }

        if (totalTime <= Mathf.Epsilon)
        {
            totalTime = 0.1f;
        }

        // Z = Zo + Voz * t -  0.5 * g * t * t 
        initialUpVelocity = new Vector3(0f, -9.8f * totalTime / 2f, 0f);
        
        // Only the first configured burst is read, and its maxCount decides how many particles are
        // emitted.
        ParticleSystem.Burst[] bstArray = new ParticleSystem.Burst[1];
        ps.emission.GetBursts(bstArray);

        ps.Emit((int)bstArray[0].maxCount);
        int count = ps.GetParticles(p);
        for (int i = 0; i < count; i++)
        {
            // A placeholder position; the first tick replaces it with the start offset around the
            // object.
            p[i].position = srcPosition;
            Vector2 randomPosition = (Random.insideUnitCircle) * finalRadius;
            finalRadiusPosition[i] = new Vector3(randomPosition.x, 0, randomPosition.y);

            Vector2 randomStartPosition = (Random.insideUnitCircle) * startRadius;
            startRadiusPosition[i] = new Vector3(randomStartPosition.x, 0, randomStartPosition.y);

            canShakeArray[i] = Random.Range(0f, 100f) <= shakeProbability ? true : false;

            // Get direction vector
            Vector3 dir = (targetPosition + finalRadiusPosition[i]) - (srcPosition + startRadiusPosition[i]) ;
            Vector3 rotVector = Quaternion.LookRotation(dir, Vector3.up).eulerAngles ;
            arrowDirection[i] = rotVector ;
        }

        initialized = true;
    }

    void OnDestroy ()
    {

    }

    /// <summary>
    /// Runs once per HailTickManager tick with dt. The in-flight branch advances currentTime after
    /// placing particles, so the first tick places them at their start offsets.
    /// </summary>
    void UpdateTicks(float dt)
    {
        if (!initialized)
            return;

        if (ps != null)
        {

            int count = ps.GetParticles(p);
            // Settled phase: particles sit at their final offsets and only shaking ones are
            // rotated.
            if (currentTime >= totalTime)
            {
                currentTime = totalTime;
                for (int i = 0; i < count; i++)
                {
                    Vector3 newPos = gameObject.transform.position + Vector3.Lerp(startRadiusPosition[i], finalRadiusPosition[i], currentTime / totalTime);
                    p[i].position = newPos;
                }

                if (canShake)
                {
                    // The wobble amplitude shrinks linearly to zero as shakeTime reaches
                    // shakeTotalTime. For example, amplitude 4, total 1 and shakeTime 0.5 give a
                    // peak of 2. The phase follows Time.time, not currentTime.
                    Vector3 canShakeVector = new Vector3(0f, Mathf.Sin(Time.time * shakeFrequency) * shakeAmplitude * (shakeTotalTime - shakeTime ), 0f) ;
                    for (int i = 0; i < count; i++)
                    {
                        if (canShakeArray[i])
                        {
                            // The projectile's local pitch about its right axis, combined with
                            // this particle's yaw about its up axis; the yaw is applied after the
                            // pitch.
                            Quaternion q = Quaternion.AngleAxis(projectileTransform.localEulerAngles.x, projectileTransform.transform.right);
                            Quaternion yaw = Quaternion.AngleAxis(arrowDirection[i].y + rotationSpeed.y * (currentTime), projectileTransform.transform.up);
                            Quaternion final = yaw * q;
                            p[i].rotation3D = (final.eulerAngles) + canShakeVector ;
                        }
                    }

                    shakeTime += shakeTimeInterval;
                    if (shakeTime >= shakeTotalTime)
                    {
                        shakeTime = shakeTotalTime ;
                    }
                }
            }
            else
            {

                for (int i = 0; i < count; i++)
                {
                    Vector3 newPos = gameObject.transform.position + Vector3.Lerp(startRadiusPosition[i], finalRadiusPosition[i], currentTime / totalTime);
                    p[i].position = newPos;

                    Quaternion q = Quaternion.AngleAxis(projectileTransform.localEulerAngles.x, projectileTransform.transform.right);
                    Quaternion yaw = Quaternion.AngleAxis(arrowDirection[i].y + rotationSpeed.y * (currentTime), projectileTransform.transform.up);
                    Quaternion final = yaw * q;
                    p[i].rotation3D = final.eulerAngles;
                }
                currentTime += dt;
            }

            // Writes the changed particles back; without this call the edits have no visible
            // effect.
            ps.SetParticles(p, count);
        }
    }
}
