/*
 * Drives a networked lava plane that rises in steps. The controlling peer writes height and
 * intensity into replicated state in SimulateController. On every peer, Update moves the plane to
 * that height under the camera's x, shakes the camera and scales particle emission by intensity.
 * InitialPosition eases the plane to its start height with the collider off, then restarts the
 * rise timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Bolt;

public class LavaPlane : EntityEventListener<ILavaState>
{
    private Transform cam;
    private BoxCollider2D col;
    private float lastRiseTime;
    private float lastRiseHeight;

    private ParticleSystem.EmissionModule bubblesEmission;
    private ParticleSystem.EmissionModule embersBackEmission;
    private ParticleSystem.EmissionModule embersFrontEmission;

    private ParticleSystem bubbles;
    private ParticleSystem embersBack;
    private ParticleSystem embersFront;

    public float vibrateIntensity = 0;

    [Header("CameraShake")]
    public AnimationCurve shakeCurve;
    public float shakeFactor;

    [Header("Rising")]
    public AnimationCurve riseCurve;
    public float riseInterval;
    public float startHeightOffset;

    [Header("Particles")]
    public float maxActivity;
    public float minActivity;

    void Awake()
    {
        cam = FindObjectOfType<Camera>().transform;
        col = GetComponent<BoxCollider2D>();
        
        // Registers with the game on every peer, which is how peers that did not spawn the lava
        // get a reference to it.
        App.game.lava = this;
    }

    public override void Attached()
    {
        var emittersContainer = transform.Find("Lava");

        bubbles = emittersContainer.Find("Bubbles").GetComponent<ParticleSystem>();
        embersBack = emittersContainer.Find("EmbersBack").GetComponent<ParticleSystem>();
        embersFront = emittersContainer.Find("EmbersFront").GetComponent<ParticleSystem>();

        bubblesEmission = bubbles.emission;
        embersBackEmission = embersBack.emission;
        embersFrontEmission = embersFront.emission;
    }

    public override void ControlGained()
    {
        StartCoroutine(InitialPosition());
    }

    public IEnumerator InitialPosition()
    {
        if (!entity.IsOwner) {
            yield break;
        }

        // While the collider is off, SimulateController keeps resetting the rise timer, so rising
        // starts fresh once positioning ends.
        col.enabled = false;

        var wait = new WaitUntil(() =>
        {
            var pos = transform.position;
            var camPos = cam.position;
            // Each frame the height moves 5% of the remaining way to startHeightOffset; from 10
            // toward 0 it goes 9.5, then 9.025, and so on until it is within 0.1.
            pos = Vector3.Lerp(pos, new Vector3(camPos.x, startHeightOffset, 0), 0.05f);

            state.Height = pos.y;
            return Mathf.Abs(pos.y - startHeightOffset) < 0.1f;
        });

        yield return wait;
        state.Height = startHeightOffset;
        lastRiseHeight = startHeightOffset;

        lastRiseTime = Time.time;

        bubbles.Clear();
        embersBack.Clear();
        embersFront.Clear();

        col.enabled = true;
    }

    void Update()
    {
        var pos = transform.position;
        pos.y = state.Height;
        pos.x = cam.position.x;
        transform.position = pos;

        float intensity = state.Intensity;
        CameraShaker.AddTrauma(intensity * shakeFactor * Time.deltaTime);

        // Linear between minActivity at intensity 0 and maxActivity at 1; the embers get a quarter
        // of the bubble rate.
        float activity = minActivity + (maxActivity - minActivity) * intensity;

        bubblesEmission.rateOverTime = new ParticleSystem.MinMaxCurve(activity);
        embersBackEmission.rateOverTime = new ParticleSystem.MinMaxCurve(activity * 0.25f);
        embersFrontEmission.rateOverTime = new ParticleSystem.MinMaxCurve(activity * 0.25f);
    }

    public override void SimulateController()
    {
        if (!col.enabled) {
            lastRiseTime = Time.time;
            
            return;
        }

        // Each step lasts riseInterval. With 2 seconds and 1 elapsed, progress is 0.5 and the
        // height is the step's base plus riseCurve(0.5); when a step ends, the current height
        // becomes the next step's base.
        float rt = Time.time - lastRiseTime;
        if (rt >= riseInterval) {
            lastRiseTime = Time.time;
            lastRiseHeight = state.Height;
            return;
        }

        float progress = rt / riseInterval;
        state.Height = lastRiseHeight + riseCurve.Evaluate(progress);
        state.Intensity = shakeCurve.Evaluate(progress);
        vibrateIntensity = 0.67f * shakeCurve.Evaluate(progress);
    }

    public override void Detached()
    {
        vibrateIntensity = 0;
    }
}
