/*
 * Drives a full-screen material through one shared instance. Property wrappers read and write
 * shader floats on the renderer's material, while Hiccup, XrayOut and SetAberrationAmount start
 * coroutines that ease those floats back to resting values and then reassign the material captured
 * in Awake. The brightness ramp keeps its handle so a new hiccup can cancel the old one, and the
 * aberration decay is restarted by name.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

// applies full-screen effects (brightness, temperature, xray, aberration, quantization) to the game

public class ScreenEffects : MonoBehaviour
{
    public static ScreenEffects shared;
    
    private Material sharedMaterial;
    private Renderer _renderer;
    
    // 0 is no effect, 1 is strong effect, higher may be possible
    public float brightness
    {
        // Without a renderer, before Awake or on a duplicate, reads return 0 and writes are
        // ignored.
        get
        {
            if (_renderer == null) return 0f;
            return _renderer.material.GetFloat("_Brightness");
        }
        
        set
        {
            if (_renderer == null) return;
            _renderer.material.SetFloat("_Brightness", value);
        }
    }

    public float temperature
    {
        get
        {
            if (_renderer == null) return 0f;
            return _renderer.material.GetFloat("_Temperature");
        }
        
        set
        {
            if (_renderer == null) return;
            _renderer.material.SetFloat("_Temperature", value);
        }
    }

    // 0 is no effect, 1 is strong effect, higher may be possible
    public float xray
    {
        get
        {
            if (_renderer == null) return 0f;
            return _renderer.material.GetFloat("_Xray");
        }
        
        set
        {
            if (_renderer == null) return;
            _renderer.material.SetFloat("_Xray", value);
        }
    }

    private float aberrationAmount;
    private Coroutine brightnessCoroutine;
    
    [HideInInspector]
    private bool _quantized;

    public bool quantized
    {
        get => _quantized;

        set
        {
            _quantized = value;
            
            if (_quantized)
            {
                _renderer.material.SetInt("_Quantized", 1);
            }
            else
            {
                _renderer.material.SetInt("_Quantized", 0);
            }
        }
    }


    // PRIVATE -----


    void Awake()
    {
        // set up singleton
        
        if (shared == null)
        {
            shared = this;
        }
        else if(shared != this)
        {
            // Only this component is destroyed; the GameObject and its other components stay.
            Destroy(this);
            return;
        }

        _renderer = GetComponent<Renderer>();
        sharedMaterial = _renderer.material;
    }

    public void Hiccup(float time = 0.25f)
    {
        // Flashes to 3 and ramps back to 1 over time; the previous ramp is stopped first so two
        // ramps never fight over the same float.
        brightness = 3f;
        if (brightnessCoroutine != null) StopCoroutine(brightnessCoroutine);
        brightnessCoroutine = StartCoroutine(MaterialToCoroutine("_Brightness", 1f, time));
        SetAberrationAmount(0.05f);
    }
    
    public void XrayOut(float time = 1f)
    {
        xray = 1f;
        StartCoroutine(MaterialToCoroutine("_Xray", 0f, time));
    }
    
    public void SetAberrationAmount(float amount)
    {
        aberrationAmount = amount;

        // Stopping by name works because the coroutine is also started by name, so the decay
        // restarts from the new amount.
        StopCoroutine("AberrationCoroutine");
        StartCoroutine("AberrationCoroutine");
    }


    private IEnumerator AberrationCoroutine()
    {
        while (true)
        {
            // Each fixed update keeps 90% of the amount, so 0.05 falls below 0.001 after 38 steps.
            aberrationAmount = Mathf.Lerp(aberrationAmount, 0f, 0.1f);

            _renderer.material.SetFloat("_AberrationAmount", aberrationAmount);

            yield return Constants.WAIT_FOR_FIXED_UPDATE;

            if (Mathf.Abs(aberrationAmount) < 0.001)
            {
                _renderer.material.SetFloat("_AberrationAmount", 0f);
                _renderer.material = sharedMaterial;
                break;
            }
        }
    }

    private IEnumerator MaterialToCoroutine(string floatName, float toValue, float time)
    {
        var startValue = _renderer.material.GetFloat(floatName);

        // The cast comes before the integer division by 4: time 0.25 gives 25 / 4 = 6 steps of
        // about 0.042 s, and time 1 gives 25 steps of 0.04 s.
        var steps = (int) (time * 100f) / 4;
        var timePerStep = (time / steps);
        var valuePerStep = (toValue - startValue) / steps;
        var timePerStepWait = new WaitForSeconds(timePerStep);
        
        for (var i = 0; i < steps; i++)
        {
            _renderer.material.SetFloat(floatName , startValue + i * valuePerStep);
            yield return timePerStepWait;
        }

        // The loop stops one step short of toValue, so the exact target is written here.
        _renderer.material.SetFloat(floatName , toValue);
        _renderer.material = sharedMaterial;
    }
}
