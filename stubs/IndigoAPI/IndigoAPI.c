/* Stand-in for the Indigo Renderer's IndigoAPI.dll: it renders nothing.
 * It keeps what the wrapper in src/ hands it and writes it out as a plain
 * XML file of its own (not Indigo's scene format). Built by IndigoAPI.targets
 * as IndigoAPI.dll.so, the name under which .NET finds DllImport("IndigoAPI.dll"). */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

typedef struct Obj
{
    const char* kind;
    char* name;
    char** keys;             /* NULL for values that are appended, not replaced */
    char** values;           /* each a whole XML element */
    int num_values;
    struct Obj** items;      /* contents of a scene or material node, a model's mesh and materials */
    int num_items;
    struct Obj* owner;       /* the object that frees it, if any */
    struct Obj* context;     /* renderer */
    struct Obj* scene;       /* renderer */
} Obj;

static int g_dummy_lighting = 0;

static Obj* create(const char* kind, const char* name)
{
    Obj* o = calloc(1, sizeof(Obj));
    o->kind = kind;
    o->name = name ? strdup(name) : NULL;
    return o;
}

static void release(Obj* o)
{
    for(int i = 0; i < o->num_items; ++i)
        if(o->items[i]->owner == o) release(o->items[i]);
    for(int i = 0; i < o->num_values; ++i) { free(o->keys[i]); free(o->values[i]); }
    free(o->keys);
    free(o->values);
    free(o->items);
    free(o->name);
    free(o);
}

/* Keeps a formatted element under key: the last value set wins; a NULL key appends. */
static void set(Obj* o, const char* key, const char* fmt, ...)
{
    char buf[1024];
    va_list args;
    va_start(args, fmt);
    vsnprintf(buf, sizeof(buf), fmt, args);
    va_end(args);
    for(int i = 0; key && i < o->num_values; ++i)
        if(o->keys[i] && strcmp(o->keys[i], key) == 0) { free(o->values[i]); o->values[i] = strdup(buf); return; }
    o->keys = realloc(o->keys, (o->num_values + 1) * sizeof(char*));
    o->values = realloc(o->values, (o->num_values + 1) * sizeof(char*));
    o->keys[o->num_values] = key ? strdup(key) : NULL;
    o->values[o->num_values++] = strdup(buf);
}

static void add_item(Obj* o, Obj* item, int owned)
{
    if(owned) item->owner = o;
    o->items = realloc(o->items, (o->num_items + 1) * sizeof(Obj*));
    o->items[o->num_items++] = item;
}

/* The scene writes its objects whole; other objects write what they own whole and name the rest. */
static void write_obj(FILE* f, Obj* o, const char* indent)
{
    char inner[64];
    snprintf(inner, sizeof(inner), "%s  ", indent);
    fprintf(f, "%s<%s", indent, o->kind);
    if(o->name) fprintf(f, " name=\"%s\"", o->name);
    fprintf(f, ">\n");
    for(int i = 0; i < o->num_values; ++i) fprintf(f, "%s%s\n", inner, o->values[i]);
    for(int i = 0; i < o->num_items; ++i)
    {
        Obj* item = o->items[i];
        if(item->owner == o || strcmp(o->kind, "scene") == 0) write_obj(f, item, inner);
        else fprintf(f, "%s<%s>%s</%s>\n", inner, item->kind, item->name, item->kind);
    }
    if(strcmp(o->kind, "scene") == 0 && g_dummy_lighting) fprintf(f, "%s<dummy_lighting/>\n", inner);
    fprintf(f, "%s</%s>\n", indent, o->kind);
}

static void write_file(Obj* o, const char* path)
{
    FILE* f = fopen(path, "w");
    if(!f) return;
    fprintf(f, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n");
    write_obj(f, o, "");
    fclose(f);
}

#define DELETE(fn) void fn(Obj* o) { release(o); }
#define SET(fn, type, tag, fmt) void fn(Obj* o, type v) { set(o, tag, "<" tag ">" fmt "</" tag ">", v); }
#define SET3(fn, tag) void fn(Obj* o, double x, double y, double z) { set(o, tag, "<" tag ">%g %g %g</" tag ">", x, y, z); }
#define ADD(fn) void fn(Obj* scene, Obj* o) { add_item(scene, o, 0); }

/* API */
void indigo_create_dummy_lighting(void) { g_dummy_lighting = 1; }
void indigo_create_sunsky(Obj* root) { add_item(root, create("sunsky", NULL), 1); }
void indigo_create_plane(Obj* root) { add_item(root, create("plane", NULL), 1); }
void indigo_write_mesh_to_file(Obj* mesh, const char* path) { write_file(mesh, path); }

/* Context */
Obj* IndigoContext_Create(void) { return create("context", NULL); }
DELETE(IndigoContext_Delete)
int IndigoContext_Initialize(Obj* o, const char* dll_path, const char* appdata_path)
{
    struct stat st;
    set(o, "dll_path", "<dll_path>%s</dll_path>", dll_path);
    set(o, "appdata_path", "<appdata_path>%s</appdata_path>", appdata_path);
    return stat(dll_path, &st) == 0 && S_ISDIR(st.st_mode) ? 0 : 1;
}

/* Material */
Obj* IndigoMaterial_CreateNode(const char* name) { return create("material", name); }
DELETE(IndigoMaterial_Delete)
Obj* IndigoMaterial_CreateDiffuse(const char* name, double r, double g, double b)
{
    Obj* o = create("diffuse", name);
    set(o, "colour", "<colour>%g %g %g</colour>", r, g, b);
    return o;
}
void IndigoMaterial_AddToNode(Obj* node, Obj* material) { add_item(node, material, 1); }
void indigo_create_default_material(Obj* root)
{
    Obj* mat = IndigoMaterial_CreateNode("Default");
    IndigoMaterial_AddToNode(mat, IndigoMaterial_CreateDiffuse("Default", 0.8, 0.8, 0.8));
    add_item(root, mat, 1);
}

/* Background */
Obj* IndigoBackground_CreateSunSky(double x, double y, double z, const char* model)
{
    Obj* o = create("sunsky", NULL);
    set(o, "sundir", "<sundir>%g %g %g</sundir>", x, y, z);
    set(o, "model", "<model>%s</model>", model);
    return o;
}
Obj* IndigoBackground_CreateUniform(double r, double g, double b, double gain)
{
    Obj* o = create("uniform", NULL);
    set(o, "colour", "<colour>%g %g %g</colour>", r, g, b);
    set(o, "gain", "<gain>%g</gain>", gain);
    return o;
}
DELETE(IndigoBackground_Delete)

/* Camera */
Obj* IndigoCamera_Create(void) { return create("camera", NULL); }
DELETE(IndigoCamera_Delete)
SET(IndigoCamera_SetLensRadius, double, "lens_radius", "%g")
SET(IndigoCamera_SetAutofocus, int, "autofocus", "%d")
SET(IndigoCamera_SetExposureDuration, double, "exposure_duration", "%g")
SET(IndigoCamera_SetFocusDistance, double, "focus_distance", "%g")
SET(IndigoCamera_SetLensSensorDistance, double, "lens_sensor_dist", "%g")
SET(IndigoCamera_SetLensShiftRightDistance, double, "lens_shift_right_distance", "%g")
SET(IndigoCamera_SetLensShiftUpDistance, double, "lens_shift_up_distance", "%g")
SET(IndigoCamera_SetSensorWidth, double, "sensor_width", "%g")
SET3(IndigoCamera_SetForwards, "forwards")
SET3(IndigoCamera_SetUp, "up")
SET3(IndigoCamera_SetPosition, "pos")
void IndigoCamera_SetFov(Obj* o, double fov, double sensor_width)
{
    set(o, "fov", "<fov sensor_width=\"%g\">%g</fov>", sensor_width, fov);
}
void IndigoCamera_SetAperature(Obj* o, double fstop, double focal_length)
{
    set(o, "aperture", "<aperture focal_length=\"%g\">%g</aperture>", focal_length, fstop);
}

/* Mesh */
Obj* IndigoMesh_Create(const char* name) { return create("mesh", name); }
DELETE(IndigoMesh_Delete)
void IndigoMesh_AddVertices(Obj* o, int num_verts, const float* v)
{
    for(int i = 0; i < num_verts; ++i, v += 3) set(o, NULL, "<vertex>%g %g %g</vertex>", v[0], v[1], v[2]);
}
void IndigoMesh_AddTextureCoordinates(Obj* o, int num_uvs, const float* uv)
{
    for(int i = 0; i < num_uvs; ++i, uv += 2) set(o, NULL, "<uv>%g %g</uv>", uv[0], uv[1]);
}
/* Records: [0, a, b, c, uva, uvb, uvc, mat_id] or [1, a, b, c, d, uva, uvb, uvc, uvd, mat_id]. */
void IndigoMesh_AddFaces(Obj* o, int num_faces, const int* f)
{
    for(int i = 0; i < num_faces; ++i)
    {
        if(f[0] == 0)
        {
            set(o, NULL, "<triangle vertices=\"%d %d %d\" uvs=\"%d %d %d\" mat_id=\"%d\"/>", f[1], f[2], f[3], f[4], f[5], f[6], f[7]);
            f += 8;
        }
        else
        {
            set(o, NULL, "<quad vertices=\"%d %d %d %d\" uvs=\"%d %d %d %d\" mat_id=\"%d\"/>", f[1], f[2], f[3], f[4], f[5], f[6], f[7], f[8], f[9]);
            f += 10;
        }
    }
}
void IndigoMesh_Build(Obj* o) { set(o, "built", "<built>1</built>"); }
SET(IndigoMesh_SetNormalSmoothing, int, "normal_smoothing", "%d")
void IndigoMesh_WriteToFile(Obj* o, const char* path) { write_file(o, path); }
void IndigoMesh_AddMaterialUsed(Obj* o, const char* material_name)
{
    set(o, NULL, "<material_used>%s</material_used>", material_name);
}

/* Model */
Obj* IndigoModel_Create(const char* name, Obj* mesh)
{
    Obj* o = create("model", name);
    add_item(o, mesh, 0);
    return o;
}
DELETE(IndigoModel_Delete)
int IndigoModel_SetTransformation(Obj* o, const float* r, const float* p, int keyframe)
{
    char key[32];
    snprintf(key, sizeof(key), "keyframe %d", keyframe);
    set(o, key, "<keyframe time=\"%d\"><rotation>%g %g %g %g %g %g %g %g %g</rotation><pos>%g %g %g</pos></keyframe>",
        keyframe, r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], p[0], p[1], p[2]);
    return 0;
}
void IndigoModel_SetMaterials(Obj* o, int num_materials, Obj** materials)
{
    o->num_items = 1; /* keeps the mesh */
    for(int i = 0; i < num_materials; ++i) add_item(o, materials[i], 0);
}

/* Renderer */
Obj* IndigoRenderer_Create(Obj* context)
{
    Obj* o = create("renderer", NULL);
    o->context = context;
    return o;
}
DELETE(IndigoRenderer_Delete)
static void report(Obj* o, const char* state)
{
    set(o, "state", "<state>%s</state>", state);
    fprintf(stderr, "IndigoRenderer: %s, scene of %d objects\n", state, o->scene ? o->scene->num_items : 0);
}
void IndigoRenderer_InitializeWithScene(Obj* o, Obj* context, Obj* root)
{
    o->context = context;
    o->scene = root;
    report(o, "initialised");
}
void IndigoRenderer_Start(Obj* o) { report(o, "started"); }
void IndigoRenderer_Pause(Obj* o) { report(o, "paused"); }
void IndigoRenderer_Resume(Obj* o) { report(o, "resumed"); }
void IndigoRenderer_UpdateScene(Obj* o) { report(o, "scene updated"); }
void IndigoRenderer_Stop(Obj* o) { report(o, "stopped"); }

/* Scene */
Obj* IndigoScene_Create(void) { return create("scene", NULL); }
DELETE(IndigoScene_Delete)
ADD(IndigoScene_AddModel)
ADD(IndigoScene_AddTonemapping)
ADD(IndigoScene_AddRenderSettings)
ADD(IndigoScene_AddCamera)
ADD(IndigoScene_AddMesh)
ADD(IndigoScene_AddMaterial)
ADD(IndigoScene_AddBackground)
void IndigoScene_WriteToXML(Obj* root, const char* path) { write_file(root, path); }
void IndigoScene_AddGroundPlane(Obj* root, double altitude, double width)
{
    Obj* o = create("ground_plane", NULL);
    set(o, "altitude", "<altitude>%g</altitude>", altitude);
    set(o, "width", "<width>%g</width>", width);
    add_item(root, o, 1);
}

/* Tonemapping */
Obj* IndigoTonemapping_Create(void) { return create("tonemapping", NULL); }
DELETE(IndigoTonemapping_Delete)
SET(IndigoTonemapping_SetType, int, "type", "%d")
SET(IndigoTonemapping_EvAdjust, double, "ev_adjust", "%g")
SET(IndigoTonemapping_SetBurn, double, "burn", "%g")
SET(IndigoTonemapping_SetIso, double, "iso", "%g")
SET(IndigoTonemapping_SetPreScale, double, "prescale", "%g")
SET(IndigoTonemapping_SetPostScale, double, "postscale", "%g")
SET(IndigoTonemapping_SetScale, double, "scale", "%g")
SET(IndigoTonemapping_SetResponseFunctionPath, const char*, "response_function_path", "%s")

/* RenderSettings */
Obj* IndigoRenderSettings_Create(void) { return create("render_settings", NULL); }
DELETE(IndigoRenderSettings_Delete)
SET(IndigoRenderSettings_SuperSampleFactor, int, "super_sample_factor", "%d")
SET(IndigoRenderSettings_HaltSamplesPerPixel, double, "halt_samples_per_pixel", "%g")
SET(IndigoRenderSettings_HaltTime, double, "halt_time", "%g")
SET(IndigoRenderSettings_Dithering, int, "dithering", "%d")
SET(IndigoRenderSettings_Vignetting, int, "vignetting", "%d")
SET(IndigoRenderSettings_ShadowPass, int, "shadow_pass", "%d")
SET(IndigoRenderSettings_RenderForegroundAlpha, int, "render_foreground_alpha", "%d")
SET(IndigoRenderSettings_MaterialIdTracer, int, "material_id_tracer", "%d")
SET(IndigoRenderSettings_DepthPass, int, "depth_pass", "%d")
SET(IndigoRenderSettings_InfoOverlay, int, "info_overlay", "%d")
SET(IndigoRenderSettings_Width, int, "width", "%d")
SET(IndigoRenderSettings_Height, int, "height", "%d")
SET(IndigoRenderSettings_Metropolis, int, "metropolis", "%d")
SET(IndigoRenderSettings_Bidirectional, int, "bidirectional", "%d")
SET(IndigoRenderSettings_ImageSavePeriod, double, "image_save_period", "%g")
