/*
 * Lets a player on foot fly a spawned drone through a first-person script camera until its battery
 * runs out or it touches something, and then blows it up in slow motion. OnKeyDown starts and
 * stops a flight and changes speed and night vision. ActivateDrone sets up the vehicle, the
 * camera, the player pose, the held prop and the looping sound. Each tick, OnTick drains the
 * battery, steers the drone, moves the camera, draws the HUD and checks for contact. A contact or
 * an empty battery ends in ExplodeDroneSlowMo, which finishes by calling DeactivateDrone to undo
 * the setup; droneActive gates all per-tick work.
 */
using System;
using System.Windows.Forms;
using System.Media;
using System.IO;
using GTA;
using GTA.Native;
using GTA.UI;
using GTA.Math;

public class DroneFPVKamikaze : Script
{
    /// <summary>
    /// Spawned drone vehicle. After deactivation the reference stays set, but OnTick ignores it
    /// because droneActive is false.
    /// </summary>
    private Vehicle drone;
    /// <summary>
    /// Script camera handle from CREATE_CAM_WITH_PARAMS; UpdateCamera treats 0 as no camera.
    /// </summary>
    private int droneCam;

    private bool droneActive = false;
    private bool cinematicMode = false;

    /// <summary>
    /// Remaining flight time in seconds. OnTick subtracts real elapsed seconds, so 60 lasts about a
    /// minute, and UpdateHUD divides by 60 to size the bar.
    /// </summary>
    private float battery = 60.0f;
    /// <summary>
    /// Set by CheckCollision on first contact. OnTick compares collisionTime against it to fire the
    /// explosion 0.33 s later.
    /// </summary>
    private bool collisionDetected = false;

    /// <summary>
    /// Time of the previous tick, used to compute delta. ActivateDrone resets it so time spent
    /// before the flight is not charged to the battery.
    /// </summary>
    private DateTime lastTick;
    private DateTime collisionTime;
    private DateTime collisionDisableTime;

    /// <summary>
    /// True for the first 3 s after spawn, while the drone's collision is off and CheckCollision
    /// ignores contacts.
    /// </summary>
    private bool collisionDisabled = false;

    private SoundPlayer droneSound;

    private Prop controlDevice;
    /// <summary>
    /// Guards deletion in DeactivateDrone, since AttachControlDevice can return without creating
    /// the prop.
    /// </summary>
    private bool propAttached = false;

    private bool nightVisionActive = false;

    // Velocidad
    private float droneSpeed = 17.78f;   // velocidad inicial
    /// <summary>
    /// Bounds that the T and Y keys clamp droneSpeed into. HandleControls uses droneSpeed directly
    /// as velocity, the HUD shows it times 3.6 as km/h, and maxSpeed also scales the speed bar.
    /// </summary>
    private float minSpeed = 2.5f;
    private float maxSpeed = 65.0f;
    /// <summary>
    /// Smoothed copy of droneSpeed shown on the HUD; it eases toward droneSpeed each tick.
    /// </summary>
    private float displayedSpeed = 0f;

    public DroneFPVKamikaze()
    {
        Tick += OnTick;
        KeyDown += OnKeyDown;
        lastTick = DateTime.Now;
    }

    /// <summary>
    /// G works only while no flight is active and the player is on foot; every other key works only
    /// during a flight. Each T adds 5 and clamps, so 17.78 goes 22.78 … 62.78 and then 65. Each Y
    /// goes 12.78, 7.78, 2.78 and then clamps to 2.5.
    /// </summary>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        Ped player = Game.Player.Character;

        if (e.KeyCode == Keys.G && !droneActive && player.IsOnFoot)
            ActivateDrone();

        if (e.KeyCode == Keys.H && droneActive)
            DeactivateDrone();

        if (e.KeyCode == Keys.T && droneActive)
        {
            droneSpeed += 5f;
            if (droneSpeed > maxSpeed) droneSpeed = maxSpeed;
        }

        if (e.KeyCode == Keys.Y && droneActive)
        {
            droneSpeed -= 5f;
            if (droneSpeed < minSpeed) droneSpeed = minSpeed;
        }

        if (e.KeyCode == Keys.U && droneActive)
        {
            nightVisionActive = !nightVisionActive;

            // Night vision stays on until U is pressed again or DeactivateDrone forces it off.
            Function.Call(Hash.SET_NIGHTVISION, nightVisionActive);

            GTA.UI.Notification.PostTicker(
                nightVisionActive ? "Vista NOCTURNA activada" : "Vista NORMAL",
                false, true
            );
        }
    }

    // ----------------------------------------------------------
    // ACTIVAR DRON
    // ----------------------------------------------------------
    private void ActivateDrone()
{
    // The drone spawns 2 m ahead of the player and 1 m up, facing the player's heading.
    Ped player = Game.Player.Character;

    // Spawn inicial en cruz
    Vector3 spawnPosition = player.Position + player.ForwardVector * 2f + new Vector3(0,0,1f);

    Model droneModel = new Model("rcmavic");
    // Waits up to 500 ms for the model. If it is unavailable, the method returns before any state
    // changes, so droneActive stays false.
    droneModel.Request(500);

    if (!droneModel.IsInCdImage || !droneModel.IsValid)
    {
        GTA.UI.Notification.PostTicker("~r~Error: modelo rcmavic no encontrado.", false, true);
        return;
    }

    drone = World.CreateVehicle(droneModel, spawnPosition, player.Heading);
    drone.IsInvincible = true;

    // Collision starts off, and the timestamp opens the 3 s window that OnTick closes.
    Function.Call(Hash.SET_ENTITY_COLLISION,
        drone.Handle, false, false
    );

    collisionDisabled = true;
    collisionDisableTime = DateTime.Now;

    Function.Call((Hash)2636792098548582430L,
        drone.Handle, true, true, false
    );

    // Congelar al jugador
    Function.Call(Hash.FREEZE_ENTITY_POSITION,
        player.Handle, true);

    // --- CÁMARA FPV pegada al dron ---
    droneCam = Function.Call<int>(Hash.CREATE_CAM_WITH_PARAMS,
    "DEFAULT_SCRIPTED_CAMERA",
    drone.Position.X,
    drone.Position.Y,
    drone.Position.Z + 1f,
    0f, 0f, 0f,
    70f,
    true,
    2
);

// Once active and rendered, this camera replaces the gameplay view. Its starting spot 1 m above
// the drone is overwritten by UpdateCamera on the first tick.
Function.Call(Hash.SET_CAM_ACTIVE, droneCam, true);

Function.Call(Hash.RENDER_SCRIPT_CAMS, true, false, 0, true, false, 0);

    // FX POSTPROCESO SUAVE CINEMATOGRÁFICO
    Function.Call(Hash.SET_TIMECYCLE_MODIFIER,
        "scanline_cam_cheap");

    // Resetear variables
    battery = 60.0f;
    // Every flight starts from the same battery, speed and mode flags, whatever the last flight
    // left behind.
    droneSpeed = 17.78f;
    droneActive = true;
    cinematicMode = false;
    collisionDetected = false;
    nightVisionActive = false;

    // PlayControlAnimation can block for up to about 5 s while the animation dictionary loads.
    PlayControlAnimation();
    AttachControlDevice();

    // Sonido
    try
    {
        // Sound is optional. A missing file only posts a notice, and any exception from loading or
        // playing is swallowed, so activation still completes.
        string soundPath = @"C:\GTA_DRONE_AUDIO\rc_bandito.wav";

        if (File.Exists(soundPath))
{
    droneSound = new SoundPlayer(soundPath);
    droneSound.PlayLooping();
}
else
{
    GTA.UI.Notification.PostTicker(
        "~r~No se encontró rc_bandito.wav",
        false, true);
}
    }
    catch { }

    // Reset after the possibly blocking animation wait, so the first delta does not charge that
    // wait to the battery.
    lastTick = DateTime.Now;
}

    // ----------------------------------------------------------
    // DESACTIVAR DRON
    // ----------------------------------------------------------
    private void DeactivateDrone()
    {
        // Reached from the H key or at the end of ExplodeDroneSlowMo. It restores the gameplay
        // camera, clears effects, unfreezes the player and deletes what ActivateDrone created;
        // drone?.Delete tolerates a null drone.
        Ped player = Game.Player.Character;

        Function.Call(Hash.RENDER_SCRIPT_CAMS, false, false, 0, true, false, 0);

        Function.Call(Hash.DESTROY_CAM, droneCam, false);

        Function.Call(Hash.CLEAR_TIMECYCLE_MODIFIER);

        Function.Call(Hash.FREEZE_ENTITY_POSITION,
    player.Handle,
    false
);

        Function.Call(Hash.SET_NIGHTVISION, false);

        drone?.Delete();

        if (droneSound != null)
        {
            droneSound.Stop();
            droneSound.Dispose();
            droneSound = null;
        }

        if (propAttached && controlDevice != null)
        {
            controlDevice.Delete();
            controlDevice = null;
            propAttached = false;
        }

        // Stops the looping carry animation started in PlayControlAnimation.
        player.Task.ClearAll();

        // With droneActive false, OnTick returns at once from the next tick.
        droneActive = false;
        cinematicMode = false;
        collisionDetected = false;
        nightVisionActive = false;
    }

    // ----------------------------------------------------------
    // ANIMACIÓN
    // ----------------------------------------------------------
    private void PlayControlAnimation()
    {
        // Polls every 100 ms for at most 50 tries, about 5 s in all. After a timeout it still
        // issues the animation.
        Ped player = Game.Player.Character;

        string dict = "anim@heists@box_carry@";
        string anim = "idle";

        if (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, dict))
            Function.Call(Hash.REQUEST_ANIM_DICT, dict);

        int timeout = 0;

        while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, dict)
            && timeout < 50)
        {
            Script.Wait(100);
            timeout++;
        }

        // A duration of -1 with the Loop flag holds the pose until Task.ClearAll in
        // DeactivateDrone.
        player.Task.PlayAnimation(
            dict, anim, 8f, -8f, -1,
            AnimationFlags.Loop | AnimationFlags.AllowRotation, 0f
        );
    }

    // ----------------------------------------------------------
    // ADJUNTAR MANDO
    // ----------------------------------------------------------
    private void AttachControlDevice()
    {
        // If the tablet model cannot load, the method returns with nothing attached and
        // propAttached left false.
        Ped player = Game.Player.Character;

        // Modelo similar al mando de RC hasta encontrar alternativa mejor
       Model controlModel = new Model("prop_cs_tablet");

        controlModel.Request(500);

        if (!controlModel.IsInCdImage || !controlModel.IsValid)
            return;

        controlDevice =
            World.CreateProp(controlModel,
            player.Position,
            true, true);

        // The prop is attached to the player at the bone index returned by GET_PED_BONE_INDEX,
        // with the listed offset and rotation.
        Function.Call(
            Hash.ATTACH_ENTITY_TO_ENTITY,
            controlDevice.Handle,
            player.Handle,
            Function.Call<int>(
                Hash.GET_PED_BONE_INDEX,
                player.Handle,
                0xDEAD),
            0.15f, 0.0f, -0.25f,
            168f, 20f, 10f,
            true, true, false,
            false, 2, true);

        propAttached = true;
    }

    // ----------------------------------------------------------
    // UPDATE
    // ----------------------------------------------------------
    private void OnTick(object sender, EventArgs e)
    {
        if (!droneActive || drone == null)
            return;

        // Reactivar colisión del dron después de 3 segundos
if (collisionDisabled)
{
    // After 3 s of real time, collision returns and CheckCollision starts reporting contacts.
    float totalTime = (float)(DateTime.Now - collisionDisableTime).TotalSeconds;

    if (totalTime >= 3.0f)
    {
        Function.Call(Hash.SET_ENTITY_COLLISION,
            drone.Handle, true, true);

        collisionDisabled = false;
    }
}

        // Delta is in real seconds; at 60 fps it is about 0.0167, so the battery falls by about 1
        // per second.
        float delta = (float)(DateTime.Now - lastTick).TotalSeconds;
        lastTick = DateTime.Now;

        battery -= delta;

        // An empty battery explodes the drone and skips the rest of this tick.
        if (battery <= 0f)
        {
            ExplodeDroneSlowMo();
            return;
        }

        // Controls run before the camera so the camera follows this tick's heading, and
        // CheckCollision runs last.
        HandleControls();
        UpdateCamera();
        UpdateHUD(delta);
        BatteryWarnings();
        CheckCollision();

        // The explosion waits 0.33 s after contact, while the chase view set by EnterCinematicMode
        // is already showing.
        if (collisionDetected)
        {
            float elapsed = (float)(DateTime.Now - collisionTime).TotalSeconds;

            if (elapsed >= 0.33f)
            {
                ExplodeDroneSlowMo();
                collisionDetected = false;
            }
        }
    }

    // ----------------------------------------------------------
    // CONTROLES
    // ----------------------------------------------------------
    private void HandleControls()
    {
        // Heading and velocity are overwritten every tick, so the drone flies at a constant
        // droneSpeed along the gameplay camera direction, vertical part included. For example,
        // looking 30° down at 17.78 gives a descent of about 8.9 per second.
        Vector3 forward = GameplayCamera.Direction;
        forward.Normalize();

        // The heading comes from the X and Y parts only, so pitch does not affect it.
        float heading =
            Function.Call<float>(
                Hash.GET_HEADING_FROM_VECTOR_2D,
                forward.X,
                forward.Y);

        Function.Call(
            Hash.SET_ENTITY_HEADING,
            drone.Handle,
            heading);

        Vector3 velocity = forward * droneSpeed;

        Function.Call(
            Hash.SET_ENTITY_VELOCITY,
            drone.Handle,
            velocity.X,
            velocity.Y,
            velocity.Z);
    }

    // ----------------------------------------------------------
    // CÁMARA
    // ----------------------------------------------------------
    private void UpdateCamera()
{
    // Skipped in cinematic mode so the fixed chase view from EnterCinematicMode is not
    // overwritten. Otherwise the camera sits 1.5 m behind the drone and 0.3 m above it, copying
    // the drone's rotation.
    if (droneCam == 0 || cinematicMode)
        return;

    Vector3 pos = drone.Position - drone.ForwardVector * 1.5f + new Vector3(0f, 0f, 0.3f);
    Vector3 rot = drone.Rotation;

    Function.Call(Hash.SET_CAM_COORD, droneCam, pos.X, pos.Y, pos.Z);
    Function.Call(Hash.SET_CAM_ROT, droneCam, rot.X, rot.Y, rot.Z, 2);
}

    // ----------------------------------------------------------
    // HUD BONITO
    // ----------------------------------------------------------
    private void UpdateHUD(float delta)
    {
        // The layout is worked out in a 1280×720 pixel space, then divided into the 0..1 screen
        // fractions that DRAW_RECT takes as rectangle centres. For example, the battery bar's
        // centre x is (50+150)/1280 = 0.15625.
        int screenWidth = 1280;
        int screenHeight = 720;

        // --- Barra de batería ---
        int barWidth = 300;
        int barHeight = 25;
        int barX = 50;
        int barY = 50;

        // The colour turns yellow below 0.66 (about 39.6 s left) and red below 0.33 (about 19.8 s
        // left); Max keeps the value from going negative.
        float batteryPercent = Math.Max(0f, battery / 60f);

        System.Drawing.Color barColor = System.Drawing.Color.Green; // OK
        if (batteryPercent < 0.33f)
            barColor = System.Drawing.Color.Red; // Baja
        else if (batteryPercent < 0.66f)
            barColor = System.Drawing.Color.Yellow; // Media

        // Fondo
        Function.Call(Hash.DRAW_RECT,
            (barX + barWidth/2) / (float)screenWidth,
            (barY + barHeight/2) / (float)screenHeight,
            barWidth/(float)screenWidth,
            barHeight/(float)screenHeight,
            0, 0, 0, 150);

        // Barra interior
        int filledWidth = (int)(barWidth * batteryPercent);
        // The centre sits at barX + filledWidth/2, so the fill stays anchored at the left edge; at
        // 30 s the fill is 150 px of the 300.
        Function.Call(Hash.DRAW_RECT,
            (barX + filledWidth/2) / (float)screenWidth,
            (barY + barHeight/2) / (float)screenHeight,
            filledWidth/(float)screenWidth,
            barHeight/(float)screenHeight,
            barColor.R, barColor.G, barColor.B, 255);

        // --- Retícula minimalista ---
        int centerX = screenWidth / 2;
        // The crosshair is made of four thin rectangles offset 1 px around the centre (640, 360).
        int centerY = screenHeight / 2;
        int cross = 20;
        int thickness = 2;

        // Horizontal superior
        Function.Call(Hash.DRAW_RECT, centerX/(float)screenWidth, (centerY - thickness/2)/(float)screenHeight, cross/(float)screenWidth, thickness/(float)screenHeight, 255,255,255,200);
        // Horizontal inferior
        Function.Call(Hash.DRAW_RECT, centerX/(float)screenWidth, (centerY + thickness/2)/(float)screenHeight, cross/(float)screenWidth, thickness/(float)screenHeight, 255,255,255,200);
        // Vertical izquierda
        Function.Call(Hash.DRAW_RECT, (centerX - thickness/2)/(float)screenWidth, centerY/(float)screenHeight, thickness/(float)screenWidth, cross/(float)screenHeight, 255,255,255,200);
        // Vertical derecha
        Function.Call(Hash.DRAW_RECT, (centerX + thickness/2)/(float)screenWidth, centerY/(float)screenHeight, thickness/(float)screenWidth, cross/(float)screenHeight, 255,255,255,200);

       // Coordenadas del dron (posición actual)
Vector3 dronePos = drone.Position;

// Ground Z
float groundZ;
// Altitude is the drone's Z minus the ground height below its position.
World.GetGroundHeight(dronePos, out groundZ, GetGroundHeightMode.Normal);

// Altura relativa al suelo
float altitude = dronePos.Z - groundZ;

// Coordenadas y altitud
string hudText =
    $"X:{dronePos.X:0.0} Y:{dronePos.Y:0.0} Z:{dronePos.Z:0.0} Alt:{altitude:0.0} m";

        // Animación de velocidad
        displayedSpeed += (droneSpeed - displayedSpeed) * delta * 5f;

        // Barra vertical derecha
        int speedBarHeight = 200;
        // The bar's top is at 720 − 50 − 200 = 470. The smoothing line above closes delta × 5 of
        // the gap each tick, about 8% at 60 fps.
        int speedBarWidth = 20;
        int speedBarX = screenWidth - 50;
        int speedBarY = screenHeight - 50 - speedBarHeight;

        // The fill is clamped at full and grows downward from the bar's top; at 65 it reaches the
        // full 200 px.
        float speedPercent = Math.Min(displayedSpeed / maxSpeed, 1f);
        int filledSpeedHeight = (int)(speedBarHeight * speedPercent);

        // Fondo
        Function.Call(Hash.DRAW_RECT,
            speedBarX/(float)screenWidth,
            (speedBarY + speedBarHeight/2)/(float)screenHeight,
            speedBarWidth/(float)screenWidth,
            speedBarHeight/(float)screenHeight,
            50,50,50,150);

        // Barra interior
        Function.Call(Hash.DRAW_RECT,
            speedBarX/(float)screenWidth,
            (speedBarY + filledSpeedHeight/2)/(float)screenHeight,
            speedBarWidth/(float)screenWidth,
            filledSpeedHeight/(float)screenHeight,
            0,200,255,255);

        // Each ShowSubtitle call replaces the previous one, so the HUD lines go into one
        // subtitle, a line each (~n~).
        hudText += $"~n~Velocidad: {displayedSpeed*3.6f:0} km/h";

        // --- Brújula ---
        float heading = Function.Call<float>(Hash.GET_ENTITY_HEADING, drone.Handle);
        // The drone's own heading, not the camera's, drives the compass text.
        string compassDirection = GetCardinalDirection(heading);

        hudText += "~n~Dirección: " + compassDirection;

        // --- Vista Normal/Noche ---
        string nightMode = nightVisionActive ? "NOCHE" : "NORMAL";
        // A 200×30 px band at the top centre shows the mode colour; the mode word itself goes in
        // the subtitle.
        System.Drawing.Color modeColor = nightVisionActive ? System.Drawing.Color.Lime : System.Drawing.Color.Gray;

        Function.Call(Hash.DRAW_RECT, centerX/(float)screenWidth, 50f/screenHeight, 200f/screenWidth, 30f/screenHeight, modeColor.R, modeColor.G, modeColor.B, 180);
        // The subtitle lasts 1000 ms but is replaced on every tick.
        GTA.UI.Screen.ShowSubtitle(hudText + "~n~" + nightMode, 1000);
    }

    /// <summary>
    /// The heading is folded into 0..360 and split into 45° sectors centred on multiples of 45.
    /// Names run N, NW, W as the angle grows, so 100° gives "W".
    /// </summary>
    private string GetCardinalDirection(float heading)
    {
        heading = (heading + 360) % 360;
        if (heading >= 337.5 || heading < 22.5) return "N";
        else if (heading >= 22.5 && heading < 67.5) return "NW";
        else if (heading >= 67.5 && heading < 112.5) return "W";
        else if (heading >= 112.5 && heading < 157.5) return "SW";
        else if (heading >= 157.5 && heading < 202.5) return "S";
        else if (heading >= 202.5 && heading < 247.5) return "SE";
        else if (heading >= 247.5 && heading < 292.5) return "E";
        else return "NE";
    }

    // ----------------------------------------------------------
    // ALERTAS BATERÍA
    // ----------------------------------------------------------
    private void BatteryWarnings()
    {
        // The beep fires only on ticks whose game time falls in the first 20 ms of each second.
        // Depending on the frame rate, that may give one beep, several, or none in a given second.
        if (battery < 10f && (Game.GameTime % 1000) < 20)
        {
            Function.Call(Hash.PLAY_SOUND_FRONTEND, -1,
                "Beep_Red",
                "DLC_HEIST_HACKING_SNAKE_SOUNDS", true);
        }
    }

    // ----------------------------------------------------------
    // COLISIÓN
    // ----------------------------------------------------------
    private void CheckCollision()
    {
        // Only the first contact after the grace window counts; later contacts are ignored until
        // the flight ends.
        if (collisionDetected || collisionDisabled) return;

        bool hasContact =
            Function.Call<bool>(
                Hash.HAS_ENTITY_COLLIDED_WITH_ANYTHING,
                drone.Handle);

        if (hasContact)
        {
            collisionDetected = true;
            collisionTime = DateTime.Now;

            // The looping sound is stopped at impact but not disposed; DeactivateDrone does that
            // later.
            droneSound?.Stop();

            EnterCinematicMode();
        }
    }

    /// <summary>
    /// The camera is placed 10 m behind and 5 m above the drone, aimed 1 m above it, then shaken.
    /// Because UpdateCamera stops in this mode, the view stays put while HandleControls keeps
    /// moving the drone.
    /// </summary>
    private void EnterCinematicMode()
    {
        cinematicMode = true;

        Vector3 camPos =
            drone.Position -
            drone.ForwardVector * 10f +
            new Vector3(0, 0, 5f);

        Vector3 lookAt =
            drone.Position + new Vector3(0, 0, 1f);

        Function.Call(
            Hash.SET_CAM_COORD,
            droneCam,
            camPos.X,
            camPos.Y,
            camPos.Z);

        Function.Call(
            Hash.POINT_CAM_AT_COORD,
            droneCam,
            lookAt.X,
            lookAt.Y,
            lookAt.Z);

        Function.Call(
            Hash.SHAKE_CAM,
            droneCam,
            "SMALL_EXPLOSION_SHAKE",
            1.5f);
    }

    // ----------------------------------------------------------
    // EXPLOSIÓN
    // ----------------------------------------------------------
    private void ExplodeDroneSlowMo()
    {
        // The battery-out path arrives here without a contact, so the chase view is set up here.
        if (!cinematicMode)
            EnterCinematicMode();

        // Time scale 0.2 slows the game to a fifth of normal speed for the explosion.
        Function.Call(
            Hash.SET_TIME_SCALE,
            0.2f);

        World.AddExplosion(
            drone.Position,
            ExplosionType.Rocket,
            10f,
            1f,
            null,
            true,
            false);

        // Pauses this script for 3000 ms, so no further ticks of this script run until the wait
        // ends.
        Script.Wait(3000);

        Function.Call(
            Hash.SET_TIME_SCALE,
            1f);

        // Removes the drone and restores the player view and controls once normal time is back.
        DeactivateDrone();
    }
}
