/*
 * Animates a networked car every frame from the RtmPlayerSync on the same object. Update sets the
 * body material's intensity from a sync flag and paints the car once. It plays a warning sound
 * when a flag turns on, toggles a target object, and rolls and steers the wheels from the position
 * change since the last frame and a smoothed sync value. Start caches the component and materials
 * that Update reads, so it must run first. Two coroutines bob rotatePart and refresh the name
 * labels, and the render camera starts switched off.
 */
using UnityEngine;
using System.Collections;
using 꿼;



public class RemoteCar : MonoBehaviour
{
    public Transform left;
    public Transform right;

    public Transform tireLeft;
    public Transform tireRight;

    public Transform rotatePart;

    public Camera renderCamera;

    public UILabel nameLabel;

    public UILabel nameLabel_rush;

    public Renderer bodyRender;

    public int mainMaterialIndex;

    public int paintMaterialIndex;

    public AudioSource shockWarn;

    public GameObject shockTarget;

    private Material mainMat;

    private Material paintMat;

    private RtmPlayerSync sync;

    private Vector3 last_pos;

    private float steering_degree = 0f;

    private float steering_vel;

    // The wheels' pitch is kept here: read back from localEulerAngles it comes flipped past 90.
    private float wheel_pitch = 0f;

    private bool new_player_has_shock = false;

    private bool isUpdated = false;

    // Use this for initialization
    private void Start()
    {
        // Seeding last_pos with the current position makes the first frame's movement zero instead
        // of the distance from the world origin.
        last_pos = transform.position;
        sync = GetComponent<RtmPlayerSync>();
        // Renderer.materials hands back this renderer's own material instances, so the intensity
        // and colour changes below touch only this car.
        mainMat = bodyRender.materials[mainMaterialIndex];
        paintMat = bodyRender.materials[paintMaterialIndex];

        Enable_Camera(false);

        StartCoroutine(UpdateNameLabel());
        StartCoroutine(UpdateRotatePart());
    }

    // Update is called once per frame
    private void Update()
    {
        if (null != mainMat)
        {
            if (sync.꿼(RtmPlayerSync.ft.꿲))
            {
                mainMat.SetFloat("_Intensity", 3f);
            }
            else
            {
                mainMat.SetFloat("_Intensity", 0f);
            }
        }

        // isUpdated means the paint is applied only once, on the first frame where 꿈.꿙() gives a
        // non-empty string; later changes to that string are ignored.
        if (null != paintMat && !isUpdated)
        {
            if (!string.IsNullOrEmpty(꿈.꿙()))
            {
                Color col = UpgradeManager.Instance().GetColor(꿈.꿙());
                paintMat.color = col;
                isUpdated = true;
            }
        }

        if (null != shockWarn)
        {
            bool newShockVal = sync.꿼(RtmPlayerSync.ft.꿺);
            // The sound plays only on a false-to-true change, so it is not restarted every frame
            // while the flag stays set.
            if (!new_player_has_shock && newShockVal)
            {
                shockWarn.Play();
            }
            new_player_has_shock = newShockVal;
        }

        if (null != shockTarget)
        {
            shockTarget.SetActive(sync.꿼(RtmPlayerSync.ft.뀀));
        }
        Vector3 move = transform.position - last_pos;
        // The sign of the cross product's y tells forward from backward motion relative to the
        // car's right axis, and direction flips the roll to match.
        Vector3 cross = Vector3.Cross(transform.right, move);
        float direction = 1.0f;
        if (cross.y > 0f)
        {
            direction = -1f;
        }
        // Roll grows with the squared distance moved this frame: moving 0.1 units gives 0.01 ×
        // 2000 = 20 degrees, signed by direction.
        float roll = move.sqrMagnitude * direction * 2000f;
        // The modulo keeps the pitch bounded; C# % keeps the sign, so backward rolling stays
        // between -360 and 0.
        wheel_pitch = (wheel_pitch + roll) % 360f;
        // SmoothDamp eases toward sync.꿺() over about 0.25 seconds, and steering_vel carries the
        // damping velocity from one frame to the next.
        steering_degree = Mathf.SmoothDamp(steering_degree, sync.꿺(), ref steering_vel, 0.25f);
        left.localEulerAngles = new Vector3(wheel_pitch, steering_degree, 0f);
        right.localEulerAngles = new Vector3(wheel_pitch, steering_degree, 0f);
        // The tire transforms get only the roll, while left and right also take the steering yaw.
        tireLeft.localEulerAngles = new Vector3(wheel_pitch, 0f, 0f);
        tireRight.localEulerAngles = new Vector3(wheel_pitch, 0f, 0f);
        // Updating last_pos last keeps the next frame's move a per-frame delta.
        last_pos = transform.position;
    }

    /// <summary>
    /// Ends at once if rotatePart is null. Otherwise it runs once per frame forever, resetting the
    /// world rotation and bobbing the part ±0.5 around its starting local height. Time advances
    /// three times faster than real time, giving a period of 2π/3 ≈ 2.1 seconds.
    /// </summary>
    private IEnumerator UpdateRotatePart()
    {
        if (null != rotatePart)
        {
            Vector3 pos = rotatePart.localPosition;

            float time = 0;
            float delta = 0;
            while (true)
            {
                rotatePart.eulerAngles = Vector3.zero;

                delta = Mathf.Sin(time) * 0.5f;
                time += Time.deltaTime * 3f;
                rotatePart.localPosition = new Vector3(pos.x, pos.y + delta, pos.z);

                yield return null;
            }

        }


        yield break;
    }

    /// <summary>
    /// Both labels get the same text every 3 seconds, and a null label is skipped on each pass.
    /// </summary>
    IEnumerator UpdateNameLabel()
    {
        while (true)
        {
            if (null != nameLabel)
            {
                nameLabel.text = 꿈.뀀();
            }
            if (null != nameLabel_rush)
            {
                nameLabel_rush.text = 꿈.뀀();
            }
            yield return new WaitForSeconds(3);
        }
    }

    /// <summary>
    /// Does nothing when no render camera is assigned.
    /// </summary>
    public void Enable_Camera(bool enable)
    {
        if (null != renderCamera)
        {
            renderCamera.gameObject.SetActive(enable);
        }
    }


}
