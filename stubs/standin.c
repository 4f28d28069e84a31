/*
 * Device stand-in. This is not the eye-tracker driver: the native driver library that
 * InteropNativeMethods imports, and the trackers behind it, cannot be had here. This plain
 * replacement exports the entry points the library calls and simulates two eye trackers inside
 * the calling process (no network, no files): a screen tracker and a headset (HMD) tracker, with
 * their settings, notifications, data streams, calibration, licences (every key refused),
 * firmware packages in its own text form ("<model>:<version>") and a diagnostics report.
 * The standin_* functions at the end let tests and the example drive hardware events.
 * Layouts follow the C# declarations in src/TobiiProInterop. Built by standin.targets.
 */
#include <math.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define API __attribute__((visibility("default")))

enum status {
    OK = 0, INVALID_PARAMETER = 10, DISPLAY_AREA_NOT_VALID = 14, BUFFER_TOO_SMALL = 15,
    ALREADY_INITIALIZED = 17, SE_NOT_SUPPORTED = 202, SE_CONNECTION_FAILED = 204,
    SE_INVALID_PARAMETER = 209, SE_CALIBRATION_ALREADY_STARTED = 210,
    SE_CALIBRATION_NOT_STARTED = 211, SE_NOT_SUBSCRIBED = 213, SE_OPERATION_FAILED = 214,
    SE_TOO_MANY_SUBSCRIBERS = 218, FIRMWARE_NOT_SUPPORTED = 401, FIRMWARE_UNKNOWN_VERSION = 402,
    FIRMWARE_DEVICE_MISMATCH = 405
};

enum capability {
    CAN_SET_DISPLAY_AREA = 1, HAS_EXTERNAL_SIGNAL = 2, HAS_EYE_IMAGES = 4, HAS_GAZE_DATA = 8,
    HAS_HMD_GAZE_DATA = 16, CAN_DO_SCREEN_CALIBRATION = 32, CAN_DO_HMD_CALIBRATION = 64,
    HAS_HMD_LENS_CONFIG = 128, CAN_DO_MONOCULAR_CALIBRATION = 256, ALWAYS = 0
};

enum stream {
    GAZE, USER_POSITION_GUIDE, HMD_GAZE, TIME_SYNC, EXTERNAL_SIGNAL, STREAM_ERRORS, EYE_IMAGE_GIF,
    EYE_IMAGE_RAW, NOTIFICATIONS, STREAM_COUNT
};

static const char *const stream_names[STREAM_COUNT] = {
    "gaze data", "user position guide", "HMD gaze data", "time synchronization data",
    "external signal", "stream errors", "eye images (GIF)", "eye images (raw)", "notifications"
};

enum notification {
    CONNECTION_LOST, CONNECTION_RESTORED, CALIBRATION_MODE_ENTERED, CALIBRATION_MODE_LEFT,
    CALIBRATION_CHANGED, TRACK_BOX_CHANGED, DISPLAY_AREA_CHANGED, GAZE_OUTPUT_FREQUENCY_CHANGED,
    EYE_TRACKING_MODE_CHANGED, DEVICE_FAULTS, DEVICE_WARNINGS
};

enum { VALID = 1, VALID_AND_USED = 1, INVALID_AND_NOT_USED = -1, LEFT = 1, RIGHT = 2 };

typedef void (*callback_t)(const void *data, void *user_data);
typedef void (*log_callback_t)(int64_t time_stamp, int source, int level, const char *message);

/* Records shared with the library; field order is the wire contract. */
typedef struct {
    float bottom_left[3], bottom_right[3], height, top_left[3], top_right[3], width;
} display_area_t;
typedef struct { float top_left[3], bottom_left[3], top_right[3]; } display_area_coordinates_t;
typedef struct { float corners[8][3]; } track_box_t;
typedef struct { float left[3], right[3]; } lens_configuration_t;
typedef struct {
    int64_t system_time_stamp;
    int type;
    union { float gaze_output_frequency; display_area_t display_area; } value;
} notification_t;
typedef struct {
    float point_on_display_area[2], point_in_user_coordinates[3];
    int point_validity;
    float pupil_diameter;
    int pupil_validity;
    float origin_in_user_coordinates[3], origin_in_track_box_coordinates[3];
    int origin_validity;
} gaze_eye_t;
typedef struct { int64_t device_time_stamp, system_time_stamp; gaze_eye_t left, right; } gaze_data_t;
typedef struct {
    float direction[3];
    int direction_validity;
    float origin[3];
    int origin_validity;
    float pupil_diameter;
    int pupil_validity;
    float pupil_position[2];
    int pupil_position_validity;
} hmd_eye_t;
typedef struct { int64_t device_time_stamp, system_time_stamp; hmd_eye_t left, right; } hmd_gaze_data_t;
typedef struct { float position[3]; int validity; } user_position_t;
typedef struct { user_position_t left, right; } user_position_guide_t;
typedef struct { int64_t request, device, response; } time_sync_t;
typedef struct { int64_t device_time_stamp, system_time_stamp; uint32_t value; int change_type; } external_signal_t;
typedef struct {
    int64_t device_time_stamp, system_time_stamp;
    int type, camera_id;
    size_t size;
    const void *data;
} eye_image_t;
typedef struct {
    int64_t device_time_stamp, system_time_stamp;
    int bits_per_pixel, padding_bits_per_pixel, width, height, type, camera_id;
    size_t size;
    const void *data;
} eye_image_raw_t;
typedef struct { int64_t system_time_stamp; int type, source; const char *message; } stream_error_t;
typedef struct {
    float position[2], left[2];
    int left_validity;
    float right[2];
    int right_validity;
} calibration_point_t;
typedef struct { int image_count, frequency, include_images; char *data; size_t capacity, size; } diagnostics_t;
typedef struct { int match_model; char on_device[512], in_package[512]; int comparison; } firmware_compatibility_t;
typedef struct { int major, minor, revision, build; } sdk_version_t;

/* The stand-in's own state. */
#define MAX_SUBSCRIBERS 8
#define MAX_SAMPLES 1024
#define SAMPLES_PER_POINT 5
#define IMAGE_WIDTH 64
#define IMAGE_HEIGHT 48
#define SLOW_PERIOD_US 100000

typedef struct { callback_t callback; void *user_data; } subscriber_t;
typedef struct { float x, y, z; int eyes; } sample_t;

typedef struct {
    const char *address, *serial_number, *model, *runtime_version;
    int capabilities, license_level;
    const float *frequencies;
    int frequency_count;
    const char *const *modes;
    int mode_count;
    char name[256], firmware_version[64], mode[64], faults[512], warnings[512];
    float frequency, track_box_shift;
    display_area_coordinates_t area;
    lens_configuration_t lens;
    int connected, calibrating, collected_count, calibration_count;
    uint32_t external_signal;
    sample_t collected[MAX_SAMPLES], calibration[MAX_SAMPLES];
    subscriber_t subscribers[STREAM_COUNT][MAX_SUBSCRIBERS];
    int subscriber_count[STREAM_COUNT];
    int64_t next_fast, next_slow;
} tracker_t;

static const float screen_frequencies[] = { 30.0f, 60.0f, 120.0f, 250.0f, 600.0f };
static const float hmd_frequencies[] = { 90.0f, 120.0f };
static const char *const screen_modes[] = { "Default", "Bright light", "Low light", "Infant", "Primate" };
static const char *const hmd_modes[] = { "Default" };

static tracker_t trackers[2] = {
    { .address = "standin://screen-1", .serial_number = "SIM-SCR-0001", .model = "SIM-SCREEN",
      .runtime_version = "1.9.3", .license_level = 3,
      .capabilities = CAN_SET_DISPLAY_AREA | HAS_EXTERNAL_SIGNAL | HAS_EYE_IMAGES | HAS_GAZE_DATA |
                      CAN_DO_SCREEN_CALIBRATION | CAN_DO_MONOCULAR_CALIBRATION,
      .frequencies = screen_frequencies, .frequency_count = 5, .modes = screen_modes, .mode_count = 5,
      .name = "Stand-in Screen Tracker", .firmware_version = "2.4.1", .mode = "Default",
      .frequency = 60.0f, .connected = 1,
      .area = { { -256.0f, 300.0f, 0.0f }, { -256.0f, 10.0f, 0.0f }, { 256.0f, 300.0f, 0.0f } } },
    { .address = "standin://hmd-1", .serial_number = "SIM-HMD-0001", .model = "SIM-HMD",
      .runtime_version = "1.1.7", .license_level = 1,
      .capabilities = HAS_HMD_GAZE_DATA | CAN_DO_HMD_CALIBRATION | HAS_HMD_LENS_CONFIG,
      .frequencies = hmd_frequencies, .frequency_count = 2, .modes = hmd_modes, .mode_count = 1,
      .name = "Stand-in Headset Tracker", .firmware_version = "1.3.0", .mode = "Default",
      .frequency = 90.0f, .connected = 1,
      .lens = { { -32.0f, 0.0f, 0.0f }, { 32.0f, 0.0f, 0.0f } } },
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t wake;
static pthread_t pump_thread;
static int initialized, stopping;
static int64_t start_time;
static log_callback_t log_callback;

static int64_t now_us(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (int64_t)ts.tv_sec * 1000000 + ts.tv_nsec / 1000;
}

static int64_t device_time(int64_t system_time)
{
    return system_time - start_time + 5000000;
}

static tracker_t *tracker_at(const char *address)
{
    for (int i = 0; i < 2; i++)
        if (address && strcmp(trackers[i].address, address) == 0)
            return &trackers[i];
    return NULL;
}

static tracker_t *tracker_of(void *handle)
{
    for (int i = 0; i < 2; i++)
        if (handle == &trackers[i])
            return &trackers[i];
    return NULL;
}

/* Status of a device call on t: missing tracker or capability, then a lost connection. */
static int check(tracker_t *t, int capability)
{
    if (!t)
        return SE_INVALID_PARAMETER;
    if ((t->capabilities & capability) != capability)
        return SE_NOT_SUPPORTED;
    return t->connected ? OK : SE_CONNECTION_FAILED;
}

/* Callbacks are always called without the lock: the library calls back into the stand-in. */
static void log_line(const char *format, ...)
{
    char message[512];
    va_list args;
    pthread_mutex_lock(&lock);
    log_callback_t callback = log_callback;
    pthread_mutex_unlock(&lock);
    if (!callback)
        return;
    va_start(args, format);
    vsnprintf(message, sizeof message, format, args);
    va_end(args);
    callback(now_us(), 0, 2, message);
}

static void emit(tracker_t *t, int stream, const void *data)
{
    subscriber_t subscribers[MAX_SUBSCRIBERS];
    pthread_mutex_lock(&lock);
    int count = t->subscriber_count[stream];
    memcpy(subscribers, t->subscribers[stream], sizeof subscribers);
    pthread_mutex_unlock(&lock);
    for (int i = 0; i < count; i++)
        subscribers[i].callback(data, subscribers[i].user_data);
}

static void notify(tracker_t *t, int type, const notification_t *payload)
{
    notification_t notification;
    memset(&notification, 0, sizeof notification);
    if (payload)
        notification = *payload;
    notification.system_time_stamp = now_us();
    notification.type = type;
    emit(t, NOTIFICATIONS, &notification);
}

static void report_error(tracker_t *t, int type, int source, const char *message)
{
    stream_error_t error = { now_us(), type, source, message };
    emit(t, STREAM_ERRORS, &error);
}

static void copy_text(char *destination, size_t capacity, const char *source)
{
    snprintf(destination, capacity, "%s", source);
}

/* Geometry. */
static void sub3(const float *a, const float *b, float *out)
{
    for (int i = 0; i < 3; i++)
        out[i] = a[i] - b[i];
}

static float length3(const float *v)
{
    return sqrtf(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
}

static display_area_t display_area_of(const display_area_coordinates_t *c)
{
    display_area_t area;
    float across[3], down[3];
    sub3(c->top_right, c->top_left, across);
    sub3(c->bottom_left, c->top_left, down);
    memcpy(area.bottom_left, c->bottom_left, sizeof area.bottom_left);
    memcpy(area.top_left, c->top_left, sizeof area.top_left);
    memcpy(area.top_right, c->top_right, sizeof area.top_right);
    for (int i = 0; i < 3; i++)
        area.bottom_right[i] = c->bottom_left[i] + across[i];
    area.width = length3(across);
    area.height = length3(down);
    return area;
}

/* The track box is a frustum: 300 x 300 mm at its front (z = 500), 500 x 400 mm at its back
 * (z = 800), both shifted along z by standin_shift_track_box. */
static float track_box_half_width(float depth) { return 150.0f + 100.0f * depth; }
static float track_box_half_height(float depth) { return 150.0f + 50.0f * depth; }

static track_box_t track_box_of(const tracker_t *t)
{
    track_box_t box;
    static const float signs[4][2] = { { 1, 1 }, { -1, 1 }, { -1, -1 }, { 1, -1 } };
    for (int plane = 0; plane < 2; plane++)
        for (int corner = 0; corner < 4; corner++) {
            float *p = box.corners[plane * 4 + corner];
            p[0] = signs[corner][0] * track_box_half_width((float)plane);
            p[1] = 200.0f + signs[corner][1] * track_box_half_height((float)plane);
            p[2] = 500.0f + 300.0f * plane + t->track_box_shift;
        }
    return box;
}

static void track_box_position(const tracker_t *t, const float *eye, float *out)
{
    float front = 500.0f + t->track_box_shift;
    float depth = (eye[2] - front) / 300.0f;
    float half_width = track_box_half_width(depth), half_height = track_box_half_height(depth);
    out[0] = (half_width - eye[0]) / (2.0f * half_width);
    out[1] = (200.0f + half_height - eye[1]) / (2.0f * half_height);
    out[2] = depth;
}

/* The simulated user: where the gaze falls on the display area (0..1) at time s. */
static void gaze_target(double s, float *u, float *v)
{
    *u = (float)(0.5 + 0.35 * sin(2.0 * M_PI * 0.23 * s));
    *v = (float)(0.5 + 0.3 * sin(2.0 * M_PI * 0.17 * s + 1.0));
}

static void fill_gaze_eye(const tracker_t *t, const display_area_t *area, float u, float v,
                          const float *origin, gaze_eye_t *eye, double s)
{
    eye->point_on_display_area[0] = u;
    eye->point_on_display_area[1] = v;
    for (int i = 0; i < 3; i++)
        eye->point_in_user_coordinates[i] = area->top_left[i] +
            u * (area->top_right[i] - area->top_left[i]) + v * (area->bottom_left[i] - area->top_left[i]);
    eye->point_validity = VALID;
    eye->pupil_diameter = (float)(3.0 + 0.3 * sin(s));
    eye->pupil_validity = VALID;
    memcpy(eye->origin_in_user_coordinates, origin, 3 * sizeof(float));
    track_box_position(t, origin, eye->origin_in_track_box_coordinates);
    eye->origin_validity = VALID;
}

static void head_eyes(double s, float *left, float *right)
{
    float head[3] = { (float)(10.0 * sin(0.5 * s)), (float)(200.0 + 5.0 * sin(0.3 * s)),
                      (float)(650.0 + 20.0 * sin(0.2 * s)) };
    memcpy(left, head, sizeof head);
    memcpy(right, head, sizeof head);
    left[0] += 31.0f;
    right[0] -= 31.0f;
}

static void make_gaze(const tracker_t *t, int64_t now, gaze_data_t *gaze, user_position_guide_t *guide)
{
    double s = (now - start_time) / 1e6;
    float u, v, left[3], right[3];
    display_area_t area = display_area_of(&t->area);
    gaze_target(s, &u, &v);
    head_eyes(s, left, right);
    gaze->device_time_stamp = device_time(now);
    gaze->system_time_stamp = now;
    fill_gaze_eye(t, &area, u, v, left, &gaze->left, s);
    fill_gaze_eye(t, &area, u, v, right, &gaze->right, s);
    memcpy(guide->left.position, gaze->left.origin_in_track_box_coordinates, sizeof guide->left.position);
    memcpy(guide->right.position, gaze->right.origin_in_track_box_coordinates, sizeof guide->right.position);
    guide->left.validity = guide->right.validity = VALID;
}

static void fill_hmd_eye(const float *origin, const float *target, hmd_eye_t *eye, double s)
{
    float direction[3];
    sub3(target, origin, direction);
    float length = length3(direction);
    for (int i = 0; i < 3; i++)
        eye->direction[i] = direction[i] / length;
    memcpy(eye->origin, origin, sizeof eye->origin);
    eye->pupil_diameter = (float)(3.5 + 0.3 * sin(s));
    eye->pupil_position[0] = 0.5f + 0.4f * eye->direction[0];
    eye->pupil_position[1] = 0.5f - 0.4f * eye->direction[1];
    eye->direction_validity = eye->origin_validity = eye->pupil_validity = eye->pupil_position_validity = VALID;
}

static void make_hmd_gaze(const tracker_t *t, int64_t now, hmd_gaze_data_t *gaze)
{
    double s = (now - start_time) / 1e6;
    float target[3] = { (float)(200.0 * sin(2.0 * M_PI * 0.2 * s)), (float)(150.0 * sin(2.0 * M_PI * 0.13 * s)), 1000.0f };
    gaze->device_time_stamp = device_time(now);
    gaze->system_time_stamp = now;
    fill_hmd_eye(t->lens.left, target, &gaze->left, s);
    fill_hmd_eye(t->lens.right, target, &gaze->right, s);
}

/* A grey picture with a dark pupil disc where the simulated user looks. */
static void draw_eye(int64_t now, uint8_t *pixels)
{
    float u, v;
    gaze_target((now - start_time) / 1e6, &u, &v);
    float cx = u * IMAGE_WIDTH, cy = v * IMAGE_HEIGHT;
    for (int y = 0; y < IMAGE_HEIGHT; y++)
        for (int x = 0; x < IMAGE_WIDTH; x++) {
            float dx = x - cx, dy = y - cy;
            pixels[y * IMAGE_WIDTH + x] = dx * dx + dy * dy <= 36.0f ? 20 : (uint8_t)(140 + x);
        }
}

typedef struct { uint8_t *out; uint8_t block[255]; int block_length; uint32_t bits; int bit_count; } gif_writer_t;

static void gif_byte(gif_writer_t *w, uint8_t b)
{
    w->block[w->block_length++] = b;
    if (w->block_length == 255) {
        *w->out++ = 255;
        memcpy(w->out, w->block, 255);
        w->out += 255;
        w->block_length = 0;
    }
}

static void gif_code(gif_writer_t *w, unsigned code)
{
    w->bits |= code << w->bit_count;
    for (w->bit_count += 9; w->bit_count >= 8; w->bit_count -= 8, w->bits >>= 8)
        gif_byte(w, w->bits & 255);
}

/* GIF89a with a 256-level grey palette. The LZW stream sends every pixel as a literal 9-bit
 * code and a clear code every 250 pixels, so the decoder's table never outgrows 9 bits. */
static size_t encode_gif(const uint8_t *pixels, uint8_t *out)
{
    static const uint8_t screen[7] = { IMAGE_WIDTH, 0, IMAGE_HEIGHT, 0, 0xF7, 0, 0 };
    static const uint8_t image[10] = { 0x2C, 0, 0, 0, 0, IMAGE_WIDTH, 0, IMAGE_HEIGHT, 0, 0 };
    gif_writer_t w = { .out = out };
    memcpy(w.out, "GIF89a", 6);
    memcpy(w.out + 6, screen, 7);
    w.out += 13;
    for (int i = 0; i < 256; i++, w.out += 3)
        w.out[0] = w.out[1] = w.out[2] = (uint8_t)i;
    memcpy(w.out, image, 10);
    w.out += 10;
    *w.out++ = 8;
    for (int i = 0; i < IMAGE_WIDTH * IMAGE_HEIGHT; i++) {
        if (i % 250 == 0)
            gif_code(&w, 256);
        gif_code(&w, pixels[i]);
    }
    gif_code(&w, 257);
    if (w.bit_count > 0)
        gif_byte(&w, w.bits & 255);
    if (w.block_length > 0) {
        *w.out++ = (uint8_t)w.block_length;
        memcpy(w.out, w.block, w.block_length);
        w.out += w.block_length;
    }
    *w.out++ = 0;
    *w.out++ = 0x3B;
    return (size_t)(w.out - out);
}

static int has_data_subscribers(const tracker_t *t)
{
    static const int streams[] = { GAZE, USER_POSITION_GUIDE, HMD_GAZE, TIME_SYNC, EYE_IMAGE_GIF, EYE_IMAGE_RAW };
    for (size_t i = 0; i < sizeof streams / sizeof streams[0]; i++)
        if (t->subscriber_count[streams[i]] > 0)
            return 1;
    return 0;
}

static int advance(int64_t *next, int64_t period, int64_t now)
{
    if (*next == 0)
        *next = now;
    if (now < *next)
        return 0;
    *next += period;
    if (*next <= now)
        *next = now + period;
    return 1;
}

/* Sends the samples that are due on t; called with the lock held, returns with it held. */
static void pump_tracker(tracker_t *t, int64_t now)
{
    if (!t->connected || !has_data_subscribers(t)) {
        t->next_fast = t->next_slow = 0;
        return;
    }
    int fast = advance(&t->next_fast, (int64_t)(1e6 / t->frequency), now);
    int slow = advance(&t->next_slow, SLOW_PERIOD_US, now);
    int screen = (t->capabilities & HAS_GAZE_DATA) != 0;
    int images = t->subscriber_count[EYE_IMAGE_GIF] + t->subscriber_count[EYE_IMAGE_RAW] > 0;
    gaze_data_t gaze;
    user_position_guide_t guide;
    hmd_gaze_data_t hmd_gaze;
    if (fast && screen)
        make_gaze(t, now, &gaze, &guide);
    else if (fast)
        make_hmd_gaze(t, now, &hmd_gaze);
    pthread_mutex_unlock(&lock);
    if (fast && screen) {
        emit(t, GAZE, &gaze);
        emit(t, USER_POSITION_GUIDE, &guide);
    } else if (fast) {
        emit(t, HMD_GAZE, &hmd_gaze);
    }
    if (slow) {
        time_sync_t sync;
        sync.request = now_us();
        sync.device = device_time(now_us());
        sync.response = now_us();
        emit(t, TIME_SYNC, &sync);
    }
    if (slow && images) {
        static uint8_t pixels[IMAGE_WIDTH * IMAGE_HEIGHT], gif[8192];
        draw_eye(now, pixels);
        eye_image_raw_t raw = { device_time(now), now, 8, 0, IMAGE_WIDTH, IMAGE_HEIGHT, 0, 0, sizeof pixels, pixels };
        emit(t, EYE_IMAGE_RAW, &raw);
        eye_image_t image = { device_time(now), now, 0, 0, encode_gif(pixels, gif), gif };
        emit(t, EYE_IMAGE_GIF, &image);
    }
    pthread_mutex_lock(&lock);
}

static void *pump(void *unused)
{
    (void)unused;
    pthread_mutex_lock(&lock);
    while (!stopping) {
        for (int i = 0; i < 2; i++)
            pump_tracker(&trackers[i], now_us());
        int64_t due = INT64_MAX;
        for (int i = 0; i < 2; i++) {
            if (trackers[i].next_fast && trackers[i].next_fast < due)
                due = trackers[i].next_fast;
            if (trackers[i].next_slow && trackers[i].next_slow < due)
                due = trackers[i].next_slow;
        }
        if (stopping)
            break;
        if (due == INT64_MAX) {
            pthread_cond_wait(&wake, &lock);
        } else {
            struct timespec until = { (time_t)(due / 1000000), (long)(due % 1000000) * 1000 };
            pthread_cond_timedwait(&wake, &lock, &until);
        }
    }
    pthread_mutex_unlock(&lock);
    return NULL;
}

/* Discovery and information. */
API int tobii_pro_initialize(void)
{
    pthread_condattr_t attributes;
    pthread_mutex_lock(&lock);
    if (initialized) {
        pthread_mutex_unlock(&lock);
        return ALREADY_INITIALIZED;
    }
    initialized = 1;
    stopping = 0;
    start_time = now_us();
    pthread_condattr_init(&attributes);
    pthread_condattr_setclock(&attributes, CLOCK_MONOTONIC);
    pthread_cond_init(&wake, &attributes);
    pthread_create(&pump_thread, NULL, pump, NULL);
    pthread_mutex_unlock(&lock);
    return OK;
}

API int tobii_pro_terminate(void)
{
    pthread_mutex_lock(&lock);
    if (!initialized) {
        pthread_mutex_unlock(&lock);
        return OK;
    }
    stopping = 1;
    initialized = 0;
    pthread_cond_broadcast(&wake);
    pthread_mutex_unlock(&lock);
    pthread_join(pump_thread, NULL);
    return OK;
}

API int tobii_pro_find_all_eyetrackers(void **eye_trackers, size_t capacity, size_t *count)
{
    size_t found = 0;
    for (; eye_trackers && found < capacity && found < 2; found++)
        eye_trackers[found] = &trackers[found];
    *count = eye_trackers ? found : 2;
    log_line("Search found %d eye trackers", 2);
    return OK;
}

API int tobii_pro_get_eyetracker(const char *address, void **eye_tracker)
{
    tracker_t *t = tracker_at(address);
    *eye_tracker = t;
    return t ? OK : INVALID_PARAMETER;
}

API int tobii_pro_get_property(void *handle, int property, char *value)
{
    tracker_t *t = tracker_of(handle);
    if (!t || property < 0 || property > 5)
        return SE_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    const char *values[6] = { t->address, t->name, t->serial_number, t->model, t->firmware_version, t->runtime_version };
    copy_text(value, 256, values[property]);
    pthread_mutex_unlock(&lock);
    return OK;
}

API int tobii_pro_get_capabilities(void *handle, int *capabilities)
{
    tracker_t *t = tracker_of(handle);
    if (!t)
        return SE_INVALID_PARAMETER;
    *capabilities = t->capabilities;
    return OK;
}

API int tobii_pro_get_sdk_version(sdk_version_t *version)
{
    *version = (sdk_version_t){ 0, 9, 0, 1 };
    return OK;
}

API int tobii_pro_get_system_time_stamp(int64_t *time_stamp)
{
    *time_stamp = now_us();
    return OK;
}

API int tobii_pro_logging_subscribe(log_callback_t callback)
{
    pthread_mutex_lock(&lock);
    log_callback = callback;
    pthread_mutex_unlock(&lock);
    log_line("Subscribed to logs");
    return OK;
}

API int tobii_pro_logging_unsubscribe(void)
{
    pthread_mutex_lock(&lock);
    log_callback = NULL;
    pthread_mutex_unlock(&lock);
    return OK;
}

API int tobii_pro_set_device_name(void *handle, const char *name)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    if (status != OK)
        return status;
    if (!name || name[0] == '\0' || strlen(name) >= sizeof t->name)
        return SE_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    copy_text(t->name, sizeof t->name, name);
    pthread_mutex_unlock(&lock);
    log_line("%s: device name set to '%s'", t->address, name);
    return OK;
}

/* Subscriptions. */
static int subscribe(void *handle, int stream, int capability, callback_t callback, void *user_data)
{
    tracker_t *t = tracker_of(handle);
    if (!t)
        return SE_INVALID_PARAMETER;
    if ((t->capabilities & capability) != capability)
        return SE_NOT_SUPPORTED;
    pthread_mutex_lock(&lock);
    if (t->subscriber_count[stream] == MAX_SUBSCRIBERS) {
        pthread_mutex_unlock(&lock);
        return SE_TOO_MANY_SUBSCRIBERS;
    }
    t->subscribers[stream][t->subscriber_count[stream]++] = (subscriber_t){ callback, user_data };
    uint32_t signal = t->external_signal;
    pthread_cond_broadcast(&wake);
    pthread_mutex_unlock(&lock);
    log_line("%s: subscribed to %s", t->address, stream_names[stream]);
    if (stream == EXTERNAL_SIGNAL) {
        int64_t now = now_us();
        external_signal_t initial = { device_time(now), now, signal, 1 };
        callback(&initial, user_data);
    }
    return OK;
}

static int unsubscribe(void *handle, int stream, callback_t callback)
{
    tracker_t *t = tracker_of(handle);
    if (!t)
        return SE_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    int count = t->subscriber_count[stream];
    for (int i = 0; i < count; i++)
        if (t->subscribers[stream][i].callback == callback) {
            memmove(&t->subscribers[stream][i], &t->subscribers[stream][i + 1], (count - i - 1) * sizeof(subscriber_t));
            t->subscriber_count[stream]--;
            pthread_mutex_unlock(&lock);
            log_line("%s: unsubscribed from %s", t->address, stream_names[stream]);
            return OK;
        }
    pthread_mutex_unlock(&lock);
    return SE_NOT_SUBSCRIBED;
}

#define STREAM(name, stream, capability) \
    API int tobii_pro_subscribe_to_##name(void *t, callback_t c, void *u) { return subscribe(t, stream, capability, c, u); } \
    API int tobii_pro_unsubscribe_from_##name(void *t, callback_t c) { return unsubscribe(t, stream, c); }

STREAM(gaze_data, GAZE, HAS_GAZE_DATA)
STREAM(user_position_guide, USER_POSITION_GUIDE, HAS_GAZE_DATA)
STREAM(hmd_gaze_data, HMD_GAZE, HAS_HMD_GAZE_DATA)
STREAM(time_synchronization_data, TIME_SYNC, ALWAYS)
STREAM(external_signal_data, EXTERNAL_SIGNAL, HAS_EXTERNAL_SIGNAL)
STREAM(stream_errors, STREAM_ERRORS, ALWAYS)
STREAM(eye_image_as_gif, EYE_IMAGE_GIF, HAS_EYE_IMAGES)
STREAM(eye_image, EYE_IMAGE_RAW, HAS_EYE_IMAGES)
STREAM(notifications, NOTIFICATIONS, ALWAYS)

API int tobii_pro_report_stream_error(void *handle, const char *message)
{
    tracker_t *t = tracker_of(handle);
    if (!t)
        return SE_INVALID_PARAMETER;
    report_error(t, 5 /* UserError */, 0 /* User */, message);
    return OK;
}

/* Settings. */
API int tobii_pro_get_all_gaze_output_frequencies(void *handle, float *frequencies, int capacity, int *count)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    if (status != OK)
        return status;
    *count = t->frequency_count;
    if (capacity < t->frequency_count)
        return BUFFER_TOO_SMALL;
    memcpy(frequencies, t->frequencies, t->frequency_count * sizeof(float));
    return OK;
}

API int tobii_pro_get_gaze_output_frequency(void *handle, float *frequency)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    if (status == OK)
        *frequency = t->frequency;
    return status;
}

API int tobii_pro_set_gaze_output_frequency(void *handle, float frequency)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    if (status != OK)
        return status;
    for (int i = 0; i < t->frequency_count; i++)
        if (t->frequencies[i] == frequency) {
            pthread_mutex_lock(&lock);
            t->frequency = frequency;
            t->next_fast = 0;
            pthread_cond_broadcast(&wake);
            pthread_mutex_unlock(&lock);
            log_line("%s: gaze output frequency set to %g Hz", t->address, frequency);
            notification_t payload = { .value.gaze_output_frequency = frequency };
            notify(t, GAZE_OUTPUT_FREQUENCY_CHANGED, &payload);
            return OK;
        }
    return SE_INVALID_PARAMETER;
}

API int tobii_pro_get_all_eye_tracking_modes(void *handle, char (*modes)[64], int capacity, int *count)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    if (status != OK)
        return status;
    *count = t->mode_count;
    if (capacity < t->mode_count)
        return BUFFER_TOO_SMALL;
    for (int i = 0; i < t->mode_count; i++)
        copy_text(modes[i], 64, t->modes[i]);
    return OK;
}

API int tobii_pro_get_eye_tracking_mode(void *handle, char *mode)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    copy_text(mode, 64, t->mode);
    pthread_mutex_unlock(&lock);
    return OK;
}

API int tobii_pro_set_eye_tracking_mode(void *handle, const char *mode)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    if (status != OK)
        return status;
    for (int i = 0; mode && i < t->mode_count; i++)
        if (strcmp(t->modes[i], mode) == 0) {
            pthread_mutex_lock(&lock);
            copy_text(t->mode, sizeof t->mode, mode);
            pthread_mutex_unlock(&lock);
            log_line("%s: eye tracking mode set to '%s'", t->address, mode);
            notify(t, EYE_TRACKING_MODE_CHANGED, NULL);
            return OK;
        }
    return SE_INVALID_PARAMETER;
}

API int tobii_pro_get_display_area(void *handle, display_area_t *area)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, CAN_SET_DISPLAY_AREA);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    *area = display_area_of(&t->area);
    pthread_mutex_unlock(&lock);
    return OK;
}

API int tobii_pro_set_display_area_coordinates(void *handle, const display_area_coordinates_t *coordinates)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, CAN_SET_DISPLAY_AREA);
    if (status != OK)
        return status;
    notification_t payload = { .value.display_area = display_area_of(coordinates) };
    if (!(payload.value.display_area.width > 1e-3f) || !(payload.value.display_area.height > 1e-3f))
        return DISPLAY_AREA_NOT_VALID;
    pthread_mutex_lock(&lock);
    t->area = *coordinates;
    pthread_mutex_unlock(&lock);
    log_line("%s: display area set", t->address);
    notify(t, DISPLAY_AREA_CHANGED, &payload);
    return OK;
}

API int tobii_pro_get_track_box(void *handle, track_box_t *box)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, HAS_GAZE_DATA);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    *box = track_box_of(t);
    pthread_mutex_unlock(&lock);
    return OK;
}

API int tobii_pro_get_hmd_lens_configuration(void *handle, lens_configuration_t *lens)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, HAS_HMD_LENS_CONFIG);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    *lens = t->lens;
    pthread_mutex_unlock(&lock);
    return OK;
}

API int tobii_pro_set_hmd_lens_configuration(void *handle, const lens_configuration_t *lens)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, HAS_HMD_LENS_CONFIG);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    t->lens = *lens;
    pthread_mutex_unlock(&lock);
    log_line("%s: lens configuration set", t->address);
    return OK;
}

API int tobii_pro_get_state_string(void *handle, int type, char *state)
{
    tracker_t *t = tracker_of(handle);
    if (!t || type < 0 || type > 1)
        return SE_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    copy_text(state, 512, type == 0 ? t->faults : t->warnings);
    pthread_mutex_unlock(&lock);
    return OK;
}

/* Calibration. Samples are kept grouped by point: a new sample goes after the last one taken
 * at the same point. */
static int same_point(const sample_t *s, float x, float y, float z)
{
    return s->x == x && s->y == y && s->z == z;
}

static int calibration_step(tracker_t *t, int capability)
{
    int status = check(t, capability);
    if (status == OK && !t->calibrating)
        status = SE_CALIBRATION_NOT_STARTED;
    return status;
}

static int collect(tracker_t *t, int capability, float x, float y, float z, int eyes)
{
    int status = calibration_step(t, capability);
    if (status != OK)
        return status;
    if (capability != CAN_DO_HMD_CALIBRATION && (x < 0.0f || x > 1.0f || y < 0.0f || y > 1.0f))
        return SE_OPERATION_FAILED;
    pthread_mutex_lock(&lock);
    if (t->collected_count + SAMPLES_PER_POINT > MAX_SAMPLES) {
        pthread_mutex_unlock(&lock);
        return SE_OPERATION_FAILED;
    }
    int at = t->collected_count;
    for (int i = 0; i < t->collected_count; i++)
        if (same_point(&t->collected[i], x, y, z))
            at = i + 1;
    memmove(&t->collected[at + SAMPLES_PER_POINT], &t->collected[at], (t->collected_count - at) * sizeof(sample_t));
    for (int i = 0; i < SAMPLES_PER_POINT; i++)
        t->collected[at + i] = (sample_t){ x, y, z, eyes };
    t->collected_count += SAMPLES_PER_POINT;
    pthread_mutex_unlock(&lock);
    log_line("%s: calibration data collected at (%g, %g, %g)", t->address, x, y, z);
    return OK;
}

static int discard(tracker_t *t, int capability, float x, float y, int eyes)
{
    int status = calibration_step(t, capability);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    int kept = 0;
    for (int i = 0; i < t->collected_count; i++) {
        sample_t sample = t->collected[i];
        if (same_point(&sample, x, y, 0.0f))
            sample.eyes &= ~eyes;
        if (sample.eyes)
            t->collected[kept++] = sample;
    }
    t->collected_count = kept;
    pthread_mutex_unlock(&lock);
    log_line("%s: calibration data discarded at (%g, %g)", t->address, x, y);
    return OK;
}

static int compute(tracker_t *t, int capability, int *eyes)
{
    int status = calibration_step(t, capability);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    if (t->collected_count == 0) {
        pthread_mutex_unlock(&lock);
        return SE_OPERATION_FAILED;
    }
    *eyes = 0;
    for (int i = 0; i < t->collected_count; i++)
        *eyes |= t->collected[i].eyes;
    memcpy(t->calibration, t->collected, t->collected_count * sizeof(sample_t));
    t->calibration_count = t->collected_count;
    pthread_mutex_unlock(&lock);
    log_line("%s: calibration computed and applied", t->address);
    notify(t, CALIBRATION_CHANGED, NULL);
    return OK;
}

static int selected_eyes(int eye)
{
    return eye == 0 ? LEFT : eye == 1 ? RIGHT : LEFT | RIGHT;
}

API int tobii_pro_calibration_enter_calibration_mode(void *handle)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    if (t->calibrating) {
        pthread_mutex_unlock(&lock);
        return SE_CALIBRATION_ALREADY_STARTED;
    }
    t->calibrating = 1;
    t->collected_count = 0;
    pthread_mutex_unlock(&lock);
    log_line("%s: entered calibration mode", t->address);
    notify(t, CALIBRATION_MODE_ENTERED, NULL);
    return OK;
}

API int tobii_pro_calibration_leave_calibration_mode(void *handle)
{
    tracker_t *t = tracker_of(handle);
    int status = calibration_step(t, ALWAYS);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    t->calibrating = 0;
    t->collected_count = 0;
    pthread_mutex_unlock(&lock);
    log_line("%s: left calibration mode", t->address);
    notify(t, CALIBRATION_MODE_LEFT, NULL);
    return OK;
}

API int tobii_pro_screen_based_calibration_collect_data(void *handle, float x, float y)
{
    return collect(tracker_of(handle), CAN_DO_SCREEN_CALIBRATION, x, y, 0.0f, LEFT | RIGHT);
}

API int tobii_pro_screen_based_monocular_calibration_collect_data(void *handle, float x, float y, int eye, int *collected_eyes)
{
    int status = collect(tracker_of(handle), CAN_DO_SCREEN_CALIBRATION | CAN_DO_MONOCULAR_CALIBRATION, x, y, 0.0f, selected_eyes(eye));
    *collected_eyes = eye;
    return status;
}

API int tobii_pro_hmd_based_calibration_collect_data(void *handle, float x, float y, float z)
{
    return collect(tracker_of(handle), CAN_DO_HMD_CALIBRATION, x, y, z, LEFT | RIGHT);
}

API int tobii_pro_screen_based_calibration_discard_data(void *handle, float x, float y)
{
    return discard(tracker_of(handle), CAN_DO_SCREEN_CALIBRATION, x, y, LEFT | RIGHT);
}

API int tobii_pro_screen_based_monocular_calibration_discard_data(void *handle, float x, float y, int eye)
{
    return discard(tracker_of(handle), CAN_DO_SCREEN_CALIBRATION | CAN_DO_MONOCULAR_CALIBRATION, x, y, selected_eyes(eye));
}

API int tobii_pro_calibration_compute_and_apply(void *handle)
{
    int eyes;
    return compute(tracker_of(handle), ALWAYS, &eyes);
}

API int tobii_pro_monocular_calibration_compute_and_apply(void *handle, int *calibrated_eyes)
{
    int eyes = 0;
    int status = compute(tracker_of(handle), CAN_DO_MONOCULAR_CALIBRATION, &eyes);
    *calibrated_eyes = eyes == LEFT ? 0 : eyes == RIGHT ? 1 : 2;
    return status;
}

/* The mapped gaze of each sample lies near its point, a little apart per eye and sample. */
static void mapped_gaze(const sample_t *s, int index, int eye, float *gaze, int *validity)
{
    if (!(s->eyes & eye)) {
        gaze[0] = gaze[1] = NAN;
        *validity = INVALID_AND_NOT_USED;
        return;
    }
    float sign = eye == LEFT ? 1.0f : -1.0f;
    gaze[0] = s->x + sign * 0.01f * cosf((float)index);
    gaze[1] = s->y + sign * 0.01f * sinf((float)index);
    *validity = VALID_AND_USED;
}

API int tobii_pro_screen_based_calibration_get_calibration_points(void *handle, calibration_point_t *points, size_t capacity, size_t *count)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, CAN_DO_SCREEN_CALIBRATION);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    size_t n = (size_t)t->calibration_count;
    *count = n;
    if (points && capacity < n)
        status = BUFFER_TOO_SMALL;
    for (size_t i = 0; points && status == OK && i < n; i++) {
        const sample_t *s = &t->calibration[i];
        points[i].position[0] = s->x;
        points[i].position[1] = s->y;
        mapped_gaze(s, (int)i, LEFT, points[i].left, &points[i].left_validity);
        mapped_gaze(s, (int)i, RIGHT, points[i].right, &points[i].right_validity);
    }
    pthread_mutex_unlock(&lock);
    return status;
}

/* Calibration data blob: "SICB", a 32-bit sample count, then the samples. */
API int tobii_pro_retrieve_calibration_data(void *handle, char *data, size_t capacity, size_t *size)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    uint32_t n = (uint32_t)t->calibration_count;
    *size = 8 + n * sizeof(sample_t);
    if (data && capacity < *size)
        status = BUFFER_TOO_SMALL;
    else if (data) {
        memcpy(data, "SICB", 4);
        memcpy(data + 4, &n, 4);
        memcpy(data + 8, t->calibration, n * sizeof(sample_t));
    }
    pthread_mutex_unlock(&lock);
    return status;
}

API int tobii_pro_apply_calibration_data(void *handle, const char *data, size_t size)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    uint32_t n;
    if (status != OK)
        return status;
    if (!data || size < 8 || memcmp(data, "SICB", 4) != 0)
        return SE_INVALID_PARAMETER;
    memcpy(&n, data + 4, 4);
    if (n > MAX_SAMPLES || size != 8 + n * sizeof(sample_t))
        return SE_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    memcpy(t->calibration, data + 8, n * sizeof(sample_t));
    t->calibration_count = (int)n;
    pthread_mutex_unlock(&lock);
    log_line("%s: calibration data applied", t->address);
    notify(t, CALIBRATION_CHANGED, NULL);
    return OK;
}

/* Licences: the stand-in cannot verify a key, so it refuses every one. */
#define REFUSED 1 /* LicenseValidationResult.Tampered */

API int tobii_pro_apply_licenses(void *handle, const void **keys, const size_t *sizes, int *results, size_t count)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    (void)keys;
    (void)sizes;
    for (size_t i = 0; status == OK && i < count; i++)
        results[i] = REFUSED;
    return status;
}

API int tobii_pro_clear_applied_licenses(void *handle)
{
    return check(tracker_of(handle), ALWAYS);
}

API int tobii_pro_save_license_on_device(void *handle, const void *key, size_t size, int *result)
{
    (void)key;
    (void)size;
    *result = REFUSED;
    return check(tracker_of(handle), ALWAYS);
}

API int tobii_pro_read_license_from_device(void *handle, void *key, size_t capacity, size_t *size)
{
    (void)key;
    (void)capacity;
    *size = 0;
    return check(tracker_of(handle), ALWAYS);
}

API int tobii_pro_clear_saved_license_from_device(void *handle)
{
    return check(tracker_of(handle), ALWAYS);
}

API int tobii_pro_get_license_level(void *handle, int *level)
{
    tracker_t *t = tracker_of(handle);
    int status = check(t, ALWAYS);
    if (status == OK)
        *level = t->license_level;
    return status;
}

/* Firmware packages: the text "<model>:<version>", the version as major.minor.patch. */
static int parse_package(const char *data, size_t size, char *model, char *version)
{
    char text[128];
    int parts[3], end = 0;
    if (!data || size == 0 || size >= sizeof text)
        return 0;
    memcpy(text, data, size);
    text[size] = '\0';
    char *colon = strchr(text, ':');
    if (!colon || colon == text || colon - text >= 64)
        return 0;
    *colon = '\0';
    if (sscanf(colon + 1, "%d.%d.%d%n", &parts[0], &parts[1], &parts[2], &end) != 3 || colon[1 + end] != '\0')
        return 0;
    memcpy(model, text, (size_t)(colon - text) + 1);
    copy_text(version, 64, colon + 1);
    return 1;
}

static int compare_versions(const char *a, const char *b)
{
    int x[3] = { 0 }, y[3] = { 0 };
    sscanf(a, "%d.%d.%d", &x[0], &x[1], &x[2]);
    sscanf(b, "%d.%d.%d", &y[0], &y[1], &y[2]);
    for (int i = 0; i < 3; i++)
        if (x[i] != y[i])
            return x[i] < y[i] ? -1 : 1;
    return 0;
}

API int tobii_pro_check_firmware_package_compatibility(void *handle, const char *data, size_t size, firmware_compatibility_t *result)
{
    tracker_t *t = tracker_of(handle);
    char model[64], version[64];
    int status = check(t, ALWAYS);
    if (status != OK)
        return status;
    if (!parse_package(data, size, model, version))
        return FIRMWARE_UNKNOWN_VERSION;
    memset(result, 0, sizeof *result);
    pthread_mutex_lock(&lock);
    result->match_model = strcmp(model, t->model) == 0;
    copy_text(result->on_device, sizeof result->on_device, t->firmware_version);
    copy_text(result->in_package, sizeof result->in_package, version);
    int order = compare_versions(version, t->firmware_version);
    result->comparison = order > 0 ? 0 /* Upgrade */ : order < 0 ? 1 /* Downgrade */ : 2 /* Same */;
    pthread_mutex_unlock(&lock);
    return OK;
}

API int tobii_pro_upgrade_firmware(void *handle, const char *data, size_t size)
{
    tracker_t *t = tracker_of(handle);
    char model[64], version[64];
    int status = check(t, ALWAYS);
    if (status != OK)
        return status;
    if (t->capabilities & HAS_HMD_GAZE_DATA)
        return FIRMWARE_NOT_SUPPORTED;
    if (!parse_package(data, size, model, version))
        return FIRMWARE_UNKNOWN_VERSION;
    if (strcmp(model, t->model) != 0)
        return FIRMWARE_DEVICE_MISMATCH;
    pthread_mutex_lock(&lock);
    copy_text(t->firmware_version, sizeof t->firmware_version, version);
    pthread_mutex_unlock(&lock);
    log_line("%s: firmware upgraded to %s", t->address, version);
    return OK;
}

API int tobii_pro_get_diagnostics_package(void *handle, diagnostics_t *diagnostics)
{
    tracker_t *t = tracker_of(handle);
    char report[2048];
    int status = check(t, ALWAYS);
    if (status != OK)
        return status;
    pthread_mutex_lock(&lock);
    int length = snprintf(report, sizeof report,
        "Diagnostics report\naddress: %s\nname: %s\nserial number: %s\nmodel: %s\n"
        "firmware version: %s\nruntime version: %s\ngaze output frequency: %g\n"
        "eye tracking mode: %s\ncalibration samples: %d\nfaults: %s\nwarnings: %s\n"
        "requested image count: %d\nrequested frequency: %d\nimages included: %s\n",
        t->address, t->name, t->serial_number, t->model, t->firmware_version, t->runtime_version,
        t->frequency, t->mode, t->calibration_count, t->faults, t->warnings,
        diagnostics->image_count, diagnostics->frequency, diagnostics->include_images ? "yes" : "no");
    pthread_mutex_unlock(&lock);
    if (diagnostics->data) {
        if (diagnostics->capacity < (size_t)length)
            return BUFFER_TOO_SMALL;
        memcpy(diagnostics->data, report, (size_t)length);
    }
    diagnostics->size = (size_t)length;
    return OK;
}

/* Control functions for tests and the example: hardware events. */
API int standin_set_connected(const char *address, int connected)
{
    tracker_t *t = tracker_at(address);
    if (!t)
        return INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    t->connected = connected != 0;
    pthread_cond_broadcast(&wake);
    pthread_mutex_unlock(&lock);
    log_line("%s: connection %s", address, connected ? "restored" : "lost");
    notify(t, connected ? CONNECTION_RESTORED : CONNECTION_LOST, NULL);
    if (!connected)
        report_error(t, 0 /* ConnectionLost */, 1 /* EventPump */, "Connection to the eye tracker lost");
    return OK;
}

API int standin_set_state_string(const char *address, int type, const char *text)
{
    tracker_t *t = tracker_at(address);
    if (!t || type < 0 || type > 1 || !text)
        return INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    copy_text(type == 0 ? t->faults : t->warnings, sizeof t->faults, text);
    pthread_mutex_unlock(&lock);
    notify(t, type == 0 ? DEVICE_FAULTS : DEVICE_WARNINGS, NULL);
    return OK;
}

API int standin_set_external_signal(const char *address, unsigned int value)
{
    tracker_t *t = tracker_at(address);
    if (!t)
        return INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    t->external_signal = value;
    pthread_mutex_unlock(&lock);
    int64_t now = now_us();
    external_signal_t signal = { device_time(now), now, value, 0 /* ValueChanged */ };
    emit(t, EXTERNAL_SIGNAL, &signal);
    return OK;
}

API int standin_shift_track_box(const char *address, float dz)
{
    tracker_t *t = tracker_at(address);
    if (!t)
        return INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    t->track_box_shift += dz;
    pthread_mutex_unlock(&lock);
    notify(t, TRACK_BOX_CHANGED, NULL);
    return OK;
}
