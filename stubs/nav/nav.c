/* Stand-in for the project's native navigation library "nav": flat nav scenes with straight paths, tile grids with A*, grass force decay. */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { float x, y, z; int t; } vec3;
typedef struct { vec3 src, dst; float radius; int loopAdd; } pathctx;
typedef struct { float x, y, w, h; } rect_t;
typedef struct { float delta; } rvo_t;
typedef struct { int64_t id; int triangle; float weight, radius, maxSpeed; short mode; vec3 pos, velocity, prefVelocity; float neighborDistance, timeHorizon, timeHorizonObst, obstDistance; } agent_t;
typedef struct { int64_t id; int triangle; unsigned char useGravity, useCollide, stopped; vec3 prevPosition, position; } bullet_t;
typedef struct { vec3 pos; int triangle; short passable, layer; } locinfo_t;
typedef struct { int col, row; float size, dcost; } tileinfo_t;
typedef struct { float px, py, pz, fx, fy, fz; int start, numVertices; } plant_t;
typedef struct { int64_t *ids; int n, cap; } cell_t;
typedef struct
{
    float x0, z0, cw, ch, dcost;
    int col, row, pmode;
    unsigned char *mode;
    cell_t *roles;
    pthread_mutex_t lock;
    char name[64];
} scene_t;
typedef void (*logger_t)(const char *msg, int type);

#define TILE_MAGIC 0xFABCCBAFu
#define PLANE 4096.0f
#define BLOCK 1
#define USE_GRAVITY 1
#define USE_RVO 8
#define OK 0
#define ERR_NULL_PTR -102
#define ERR_PATH_FIND_FAIL -203
#define ERR_INSUFFICENT_BUFFER -204
#define ERR_NO_TARGET_FOUND -301
#define FOUND_SUCCESS 1
#define FOUND_FAILURE 8

static logger_t g_log;
static int g_level;

static void say(int type, const char *msg, const char *arg)
{
    char buf[256];
    if (!g_log || type < g_level) return;
    snprintf(buf, sizeof buf, msg, arg);
    g_log(buf, type);
}

static scene_t *new_scene(float x0, float z0, float cw, float ch, int col, int row, float dcost)
{
    scene_t *s = calloc(1, sizeof(scene_t));
    size_t n = (size_t)col * row;
    s->x0 = x0; s->z0 = z0; s->cw = cw; s->ch = ch; s->col = col; s->row = row; s->dcost = dcost;
    s->mode = calloc(n, 1);
    s->roles = calloc(n, sizeof(cell_t));
    pthread_mutex_init(&s->lock, NULL);
    return s;
}

static int free_scene(scene_t *s)
{
    if (!s) return -1;
    for (int i = 0; i < s->col * s->row; i++) free(s->roles[i].ids);
    pthread_mutex_destroy(&s->lock);
    free(s->roles); free(s->mode); free(s);
    return 0;
}

static float clampf(float v, float lo, float hi) { return v < lo ? lo : v > hi ? hi : v; }

static int cell_at(scene_t *s, float x, float z)
{
    float fc = floorf((x - s->x0) / s->cw), fr = floorf((z - s->z0) / s->ch);
    if (!(fc >= 0 && fr >= 0 && fc < s->col && fr < s->row)) return -1;
    return (int)fr * s->col + (int)fc;
}

static int open_cell(scene_t *s, int i) { return i >= 0 && s->mode[i] != BLOCK; }

static int open_at(scene_t *s, float x, float z) { return open_cell(s, cell_at(s, x, z)); }

static rect_t bounds(scene_t *s)
{
    rect_t r = { s->x0, s->z0, s->cw * s->col, s->ch * s->row };
    return r;
}

/* moves p along (dx, dz) by up to len while the point radius ahead stays open; gives the distance moved */
static float walk(scene_t *s, vec3 *p, float dx, float dz, float len, float radius)
{
    float m = sqrtf(dx * dx + dz * dz), d = 0, step = fminf(0.25f, 0.25f * fminf(s->cw, s->ch));
    if (!(m > 0 && len > 0) || !open_at(s, p->x, p->z)) return 0;
    dx /= m; dz /= m;
    step = fmaxf(step, len / 4096);
    while (d < len)
    {
        float n = fminf(d + step, len);
        if (!open_at(s, p->x + dx * (n + radius), p->z + dz * (n + radius))) break;
        d = n;
    }
    p->x += dx * d; p->z += dz * d; p->t = cell_at(s, p->x, p->z);
    return d;
}

static int ray_ground(scene_t *s, vec3 *o, vec3 d)
{
    float t, x, z;
    int i;
    if (d.y == 0) return -1;
    t = -o->y / d.y;
    if (!(t >= 0)) return -1;
    x = o->x + d.x * t; z = o->z + d.z * t;
    if ((i = cell_at(s, x, z)) < 0) return -1;
    o->x = x; o->y = 0; o->z = z; o->t = i;
    return i;
}

static int blockray(scene_t *s, vec3 *src, vec3 dst, float radius)
{
    float dx = dst.x - src->x, dz = dst.z - src->z, len = sqrtf(dx * dx + dz * dz), y0 = src->y, d;
    if (!s) return -1;
    d = walk(s, src, dx, dz, len, radius);
    src->y = len > 0 ? y0 + (dst.y - y0) * d / len : y0;
    src->t = 0;
    return d < len - 1e-4f ? 1 : 0;
}

static int nearest(scene_t *s, float radius, vec3 *p)
{
    int c = (int)clampf(floorf((p->x - s->x0) / s->cw), 0, s->col - 1), r = (int)clampf(floorf((p->z - s->z0) / s->ch), 0, s->row - 1);
    int best = -1, kmax = s->col > s->row ? s->col : s->row;
    float bd = 0, bx = 0, bz = 0;
    for (int k = 0; k <= kmax && best < 0; k++)
        for (int rr = r - k; rr <= r + k; rr++)
            for (int cc = c - k; cc <= c + k; cc++)
            {
                if (rr < 0 || cc < 0 || rr >= s->row || cc >= s->col || (abs(rr - r) != k && abs(cc - c) != k)) continue;
                if (!open_cell(s, rr * s->col + cc)) continue;
                float lx = s->x0 + cc * s->cw, lz = s->z0 + rr * s->ch;
                float qx = clampf(p->x, lx, lx + s->cw * 0.999f), qz = clampf(p->z, lz, lz + s->ch * 0.999f);
                float d = (qx - p->x) * (qx - p->x) + (qz - p->z) * (qz - p->z);
                if (best < 0 || d < bd) { best = rr * s->col + cc; bd = d; bx = qx; bz = qz; }
            }
    if (best < 0 || (radius > 0 && bd > radius * radius)) return 0;
    p->x = bx; p->y = 0; p->z = bz; p->t = best;
    return 1;
}

static int locinfo(scene_t *s, locinfo_t *info)
{
    int i = s ? cell_at(s, info->pos.x, info->pos.z) : -1;
    if (i < 0) return 0;
    info->pos.y = 0; info->pos.t = i; info->triangle = i; info->passable = (short)open_cell(s, i);
    return 1;
}

static int set_mode(scene_t *s, int i, short mode)
{
    if (!s || i < 0 || i >= s->col * s->row) return 0;
    s->mode[i] = (unsigned char)mode;
    return 1;
}

static int set_mode_list(scene_t *s, int *list, int size, short mode)
{
    int ok = 1;
    for (int i = 0; i < size; i++) ok &= set_mode(s, list[i], mode);
    return ok;
}

static int update_agents(scene_t *s, float dt, agent_t *a, int na, bullet_t *b, int nb)
{
    if (!s) return -1;
    for (int i = 0; i < na; i++)
    {
        agent_t *g = a + i;
        if ((g->mode & USE_RVO) && dt > 0)
        {
            float vx = g->prefVelocity.x, vz = g->prefVelocity.z, m = sqrtf(vx * vx + vz * vz), d;
            if (m > g->maxSpeed && m > 0) { vx *= g->maxSpeed / m; vz *= g->maxSpeed / m; m = g->maxSpeed; }
            d = walk(s, &g->pos, vx, vz, m * dt, 0);
            g->velocity.x = m > 0 ? vx / m * d / dt : 0; g->velocity.y = 0; g->velocity.z = m > 0 ? vz / m * d / dt : 0;
        }
        if (g->mode & USE_GRAVITY) g->pos.y = 0;
        g->triangle = cell_at(s, g->pos.x, g->pos.z);
    }
    for (int i = 0; i < nb; i++)
    {
        bullet_t *u = b + i;
        u->triangle = cell_at(s, u->position.x, u->position.z);
        u->prevPosition = u->position;
        u->prevPosition.y = 0;
        if (u->useCollide && !open_cell(s, u->triangle)) u->stopped = 1;
    }
    return 0;
}

static int collect(scene_t *s, int c0, int r0, int c1, int r1, int64_t *list, int cap)
{
    int n = 0;
    if (c0 < 0) c0 = 0;
    if (r0 < 0) r0 = 0;
    if (c1 >= s->col) c1 = s->col - 1;
    if (r1 >= s->row) r1 = s->row - 1;
    pthread_mutex_lock(&s->lock);
    for (int r = r0; r <= r1; r++)
        for (int c = c0; c <= c1; c++)
        {
            cell_t *e = s->roles + r * s->col + c;
            for (int k = 0; k < e->n; k++, n++)
                if (list && n < cap) list[n] = e->ids[k];
        }
    pthread_mutex_unlock(&s->lock);
    return list && n > cap ? cap : n;
}

static int grid(float v, float o, float size, int n)
{
    return (int)clampf(floorf((v - o) / size), -1, (float)n);
}

static int collect_rect(scene_t *s, rect_t rc, float pad, int64_t *list, int cap)
{
    if (!s) return -1;
    return collect(s, grid(rc.x - pad, s->x0, s->cw, s->col), grid(rc.y - pad, s->z0, s->ch, s->row),
        grid(rc.x + rc.w + pad, s->x0, s->cw, s->col), grid(rc.y + rc.h + pad, s->z0, s->ch, s->row), list, cap);
}

int nav_set_logger(logger_t d, int logLevel)
{
    g_log = d;
    g_level = logLevel;
    return 0;
}

int nav_anim_hash(const char *str, int size)
{
    uint32_t h = 2166136261u;
    if (size < 0) size = str ? (int)strlen(str) : 0;
    for (int i = 0; i < size; i++) h = (h ^ (unsigned char)str[i]) * 16777619u;
    return (int)h;
}

void *nav_create_scene(void)
{
    return new_scene(-PLANE, -PLANE, 2 * PLANE, 2 * PLANE, 1, 1, 1);
}

void *nav_init_scene(const unsigned char *data, int length, rect_t *rect)
{
    scene_t *s = nav_create_scene();
    *rect = bounds(s);
    say(0, "nav: scene data (%s) read as one flat walkable plane", length > 0 ? "given" : "empty");
    return s;
}

void nav_set_name(scene_t *s, const char *name)
{
    if (s) snprintf(s->name, sizeof s->name, "%s", name ? name : "");
}

void nav_set_pmode(scene_t *s, int pmode)
{
    if (s) s->pmode = pmode;
}

int nav_height_map(scene_t *s)
{
    return 0;
}

int nav_find_path_buffer(scene_t *s, pathctx ctx, unsigned char *buffer, int *size, int *ex_list, int ex_size)
{
    vec3 pt[2] = { ctx.src, ctx.dst };
    rect_t b;
    unsigned char *p = buffer, no = 0;
    int one = 1, len = 42, jump = -1, type = 0, n = 2;
    short ly = 0;
    if (!s || !buffer || !size) return ERR_NULL_PTR;
    if (*size < 50) return ERR_INSUFFICENT_BUFFER;
    b = bounds(s);
    for (int k = 0; k < 2; k++)
    {
        pt[k].x = clampf(pt[k].x, b.x, b.x + b.w * 0.9999f);
        pt[k].z = clampf(pt[k].z, b.y, b.y + b.h * 0.9999f);
        pt[k].y = 0;
        if (!open_at(s, pt[k].x, pt[k].z)) return ERR_PATH_FIND_FAIL;
    }
    memcpy(p, &one, 4); memcpy(p + 4, &len, 4); memcpy(p + 8, &jump, 4); memcpy(p + 12, &type, 4);
    memcpy(p + 16, &ly, 2); memcpy(p + 18, &ly, 2); memcpy(p + 20, &n, 4);
    p += 24;
    for (int k = 0; k < 2; k++, p += 13)
    {
        memcpy(p, &pt[k], 12);
        p[12] = no;
    }
    *size = (int)(p - buffer);
    return OK;
}

int nav_find_jump_path_buffer(scene_t *s, vec3 position, int *prevPath, int *prevDir, unsigned char *buffer, int *size)
{
    return s ? ERR_NO_TARGET_FOUND : ERR_NULL_PTR;
}

int nav_get_jump_path_buffer(scene_t *s, int path_id, short dir, unsigned char *buffer, int *size)
{
    return s ? ERR_NO_TARGET_FOUND : ERR_NULL_PTR;
}

int nav_set_jump_path_policy(scene_t *s, int path, int policy)
{
    return 0;
}

int nav_raycast(scene_t *s, vec3 *o, vec3 d)
{
    return s && ray_ground(s, o, d) >= 0 ? 0 : -1;
}

int nav_get_height(scene_t *s, vec3 *pos)
{
    if (!s || (pos->t = cell_at(s, pos->x, pos->z)) < 0) return -1;
    pos->y = 0;
    return 0;
}

int nav_get_normal(scene_t *s, vec3 *pos)
{
    if (!s) return -1;
    pos->x = 0; pos->y = 1; pos->z = 0;
    return 0;
}

int nav_pushcast(scene_t *s, vec3 *pos, vec3 dir, float radius, float length)
{
    return s && walk(s, pos, dir.x, dir.z, length, radius) > 0 ? 0 : -1;
}

int nav_blockray(scene_t *s, vec3 *src, vec3 dst, float radius)
{
    return blockray(s, src, dst, radius);
}

int nav_screen_passable(scene_t *s, vec3 *pos, vec3 dir, float length)
{
    return s && walk(s, pos, dir.x, dir.z, length, 0) > 0 ? 0 : -1;
}

int nav_get_triangle_under_pos(scene_t *s, vec3 *pos)
{
    return s ? (pos->t = cell_at(s, pos->x, pos->z)) : -1;
}

int nav_get_passable(scene_t *s, vec3 pos)
{
    return s && open_at(s, pos.x, pos.z) ? 1 : 0;
}

int nav_get_nearest_passable_position(scene_t *s, float radius, vec3 *pos)
{
    return s && nearest(s, radius, pos) ? 0 : -1;
}

int nav_set_terrain_mode(scene_t *s, int triangle, short mode)
{
    return set_mode(s, triangle, mode);
}

int nav_set_terrain_mode_list(scene_t *s, int *triangle, int size, short mode)
{
    return set_mode_list(s, triangle, size, mode);
}

int nav_remove_scene(scene_t *s)
{
    return free_scene(s);
}

int nav_update_agent(scene_t *s, rvo_t rvo, agent_t *a, int ca, bullet_t *b, int cb)
{
    return update_agents(s, rvo.delta, a, ca, b, cb);
}

int nav_get_location_info(scene_t *s, locinfo_t *info)
{
    return locinfo(s, info);
}

int nav_find_camera_position(scene_t *s, vec3 *pos, vec3 lookat)
{
    return s ? 0 : -1;
}

static int plant_force(plant_t *pl, int np, const float *col, int nc, float *forces, float mul, float lerp, int per_instance)
{
    int zero = 1, changed = 0;
    if (!pl || !forces) return -1;
    for (int i = 0; i < np; i++)
    {
        plant_t *p = pl + i;
        float tx = 0, tz = 0, fx, fy, fz;
        for (int j = 0; j < nc; j++)
        {
            const float *c = col + 4 * j;
            float dx = p->px - c[0], dz = p->pz - c[2], d = sqrtf(dx * dx + dz * dz);
            if (d < c[3] && d > 1e-5f)
            {
                tx += dx / d * (1 - d / c[3]) * mul;
                tz += dz / d * (1 - d / c[3]) * mul;
            }
        }
        fx = p->fx + (tx - p->fx) * lerp; fy = p->fy - p->fy * lerp; fz = p->fz + (tz - p->fz) * lerp;
        if (fabsf(fx) + fabsf(fy) + fabsf(fz) < 1e-4f) fx = fy = fz = 0;
        if (fx != p->fx || fy != p->fy || fz != p->fz) changed = 1;
        if (fx != 0 || fy != 0 || fz != 0) zero = 0;
        p->fx = fx; p->fy = fy; p->fz = fz;
        for (int v = per_instance ? i : p->start, e = per_instance ? i + 1 : p->start + p->numVertices; v < e; v++)
        {
            forces[4 * v] = fx; forces[4 * v + 1] = fy; forces[4 * v + 2] = fz;
        }
    }
    return zero | changed << 1;
}

int plant_updateforce(plant_t *plant, int num_plant, const float *colliders, int num_colliders, float *forces, float force_mul, float lerp)
{
    return plant_force(plant, num_plant, colliders, num_colliders, forces, force_mul, lerp, 0);
}

int plant_updateforce_gpuinstancing(plant_t *plant, int num_plant, const float *colliders, int num_colliders, float *forces, float force_mul, float lerp)
{
    return plant_force(plant, num_plant, colliders, num_colliders, forces, force_mul, lerp, 1);
}

/* tile data: uint magic 0xFABCCBAF, int version, int col, int row, float size, float dcost, then col*row terrain mode bytes (row-major) */
void *tile_init_scene(const unsigned char *data, int length, rect_t *rect)
{
    uint32_t magic = 0;
    int head[3];
    float size, dcost;
    scene_t *s;
    if (data && length >= 4) memcpy(&magic, data, 4);
    if (length < 24 || magic != TILE_MAGIC)
    {
        say(2, "tile: map data is %s", "not a tile map");
        return NULL;
    }
    memcpy(head, data + 4, 12); memcpy(&size, data + 16, 4); memcpy(&dcost, data + 20, 4);
    if (head[1] <= 0 || head[2] <= 0 || !(size > 0) || (int64_t)head[1] * head[2] > (1 << 26))
    {
        say(2, "tile: map data is %s", "out of range");
        return NULL;
    }
    s = new_scene(0, 0, size, size, head[1], head[2], dcost > 0 ? dcost : size);
    for (int i = 0; i < head[1] * head[2] && 24 + i < length; i++) s->mode[i] = data[24 + i];
    *rect = bounds(s);
    return s;
}

int tile_map_info(scene_t *s, tileinfo_t *info)
{
    if (!s) return -1;
    info->col = s->col; info->row = s->row; info->size = s->cw; info->dcost = s->dcost;
    return 0;
}

static void heap_push(int **h, int *n, int *cap, const float *f, int v)
{
    int i = (*n)++;
    if (*n > *cap) *h = realloc(*h, sizeof(int) * (*cap *= 2));
    for (; i > 0 && f[(*h)[(i - 1) / 2]] > f[v]; i = (i - 1) / 2) (*h)[i] = (*h)[(i - 1) / 2];
    (*h)[i] = v;
}

static int step_of(scene_t *s, int from, int to)
{
    return (to / s->col - from / s->col) * 3 + to % s->col - from % s->col;
}

static int heap_pop(int *h, int *n, const float *f)
{
    int top = h[0], last = h[--(*n)], i = 0;
    for (int c; (c = 2 * i + 1) < *n; i = c)
    {
        if (c + 1 < *n && f[h[c + 1]] < f[h[c]]) c++;
        if (f[h[c]] >= f[last]) break;
        h[i] = h[c];
    }
    if (*n > 0) h[i] = last;
    return top;
}

int tile_find_path_buffer(scene_t *s, pathctx ctx, unsigned char *buffer, int *size, int *ex_list, int ex_size)
{
    int n, a, z, hn = 0, hcap = 64, cnt = 0, cap, ret = FOUND_FAILURE;
    int *from, *heap, *cells;
    float *g, *f;
    unsigned char *closed;
    vec3 *out = (vec3 *)buffer;
    if (!s || !buffer || !size) return FOUND_FAILURE;
    n = s->col * s->row; a = cell_at(s, ctx.src.x, ctx.src.z); z = cell_at(s, ctx.dst.x, ctx.dst.z);
    if (a < 0 || !open_cell(s, z)) return FOUND_FAILURE;
    g = malloc(sizeof(float) * n); f = malloc(sizeof(float) * n); from = malloc(sizeof(int) * n);
    closed = calloc(n, 1); heap = malloc(sizeof(int) * hcap); cells = NULL;
    for (int i = 0; i < n; i++) g[i] = INFINITY;
    g[a] = 0; f[a] = 0; from[a] = -1;
    heap_push(&heap, &hn, &hcap, f, a);
    while (hn > 0)
    {
        int u = heap_pop(heap, &hn, f), ur = u / s->col, uc = u % s->col;
        if (closed[u]) continue;
        closed[u] = 1;
        if (u == z) break;
        for (int dr = -1; dr <= 1; dr++)
            for (int dc = -1; dc <= 1; dc++)
            {
                int r = ur + dr, c = uc + dc, v = r * s->col + c;
                if ((!dr && !dc) || r < 0 || c < 0 || r >= s->row || c >= s->col || closed[v] || !open_cell(s, v)) continue;
                if (dr && dc && (!open_cell(s, ur * s->col + c) || !open_cell(s, r * s->col + uc))) continue;
                float w = g[u] + s->dcost * (dr && dc ? 1.41421356f : 1), hr = fabsf((float)(z / s->col - r)), hc = fabsf((float)(z % s->col - c));
                if (w >= g[v]) continue;
                g[v] = w; from[v] = u;
                f[v] = w + s->dcost * (fmaxf(hr, hc) + 0.41421356f * fminf(hr, hc));
                heap_push(&heap, &hn, &hcap, f, v);
            }
    }
    if (closed[z])
    {
        cells = malloc(sizeof(int) * n);
        for (int v = z; v >= 0; v = from[v]) cells[cnt++] = v;
        cap = *size / (int)sizeof(vec3);
        n = 0;
        if (cap >= 2)
        {
            out[n] = ctx.src; out[n].y = 0; out[n++].t = a;
            for (int i = cnt - 2; i > 0 && n < cap; i--)
                if (step_of(s, cells[i + 1], cells[i]) != step_of(s, cells[i], cells[i - 1]))
                {
                    out[n].x = s->x0 + (cells[i] % s->col + 0.5f) * s->cw; out[n].y = 0;
                    out[n].z = s->z0 + (cells[i] / s->col + 0.5f) * s->ch; out[n++].t = cells[i];
                }
            if (n < cap)
            {
                out[n] = ctx.dst; out[n].y = 0; out[n++].t = z;
                *size = n;
                ret = FOUND_SUCCESS;
            }
        }
    }
    free(g); free(f); free(from); free(closed); free(heap); free(cells);
    return ret;
}

int tile_raycast(scene_t *s, vec3 *o, vec3 d)
{
    return s ? ray_ground(s, o, d) : -1;
}

int tile_pushcast(scene_t *s, vec3 *pos, vec3 dir, float radius, float length)
{
    return s && walk(s, pos, dir.x, dir.z, length, radius) > 0 ? pos->t : -1;
}

int tile_blockray(scene_t *s, vec3 *src, vec3 dst, float radius)
{
    return blockray(s, src, dst, radius);
}

int tile_screen_passable(scene_t *s, vec3 *pos, vec3 dir, float length)
{
    return s && walk(s, pos, dir.x, dir.z, length, 0) > 0 ? pos->t : -1;
}

int tile_get_tile_under_pos(scene_t *s, vec3 *pos)
{
    return nav_get_triangle_under_pos(s, pos);
}

int tile_get_passable(scene_t *s, vec3 pos)
{
    return nav_get_passable(s, pos);
}

int tile_get_nearest_passable_position(scene_t *s, float radius, vec3 *pos)
{
    return s && nearest(s, radius, pos) ? 1 : 0;
}

int tile_set_terrain_mode(scene_t *s, int triangle, short mode)
{
    return set_mode(s, triangle, mode);
}

int tile_set_terrain_mode_list(scene_t *s, int *triangle, int size, short mode)
{
    return set_mode_list(s, triangle, size, mode);
}

int tile_remove_scene(scene_t *s)
{
    return free_scene(s);
}

int tile_update_agent(scene_t *s, rvo_t rvo, agent_t *a, int ca, bullet_t *b, int cb)
{
    return update_agents(s, rvo.delta, a, ca, b, cb);
}

int tile_get_location_info(scene_t *s, locinfo_t *info)
{
    return locinfo(s, info);
}

int tile_range_rolecount(scene_t *s, rect_t rect, float r)
{
    return collect_rect(s, rect, r, NULL, 0);
}

int tile_range_rolelist(scene_t *s, rect_t rect, int64_t *list, int *size)
{
    int n = collect_rect(s, rect, 0, list, *size);
    if (n >= 0) *size = n;
    return n;
}

int tile_rolecount(scene_t *s, int tileId)
{
    if (!s || tileId < 0 || tileId >= s->col * s->row) return -1;
    return collect(s, tileId % s->col, tileId / s->col, tileId % s->col, tileId / s->col, NULL, 0);
}

int tile_rolelist(scene_t *s, int tileId, int64_t *list, int *size)
{
    int n;
    if (!s || tileId < 0 || tileId >= s->col * s->row) return -1;
    n = collect(s, tileId % s->col, tileId / s->col, tileId % s->col, tileId / s->col, list, *size);
    *size = n;
    return n;
}

int tile_insert_entity(scene_t *s, int row, int col, int64_t entity)
{
    cell_t *e;
    if (!s || row < 0 || col < 0 || row >= s->row || col >= s->col) return -1;
    pthread_mutex_lock(&s->lock);
    e = s->roles + row * s->col + col;
    if (e->n == e->cap) e->ids = realloc(e->ids, sizeof(int64_t) * (e->cap = e->cap ? e->cap * 2 : 4));
    e->ids[e->n++] = entity;
    pthread_mutex_unlock(&s->lock);
    return 0;
}

int tile_remove_entity(scene_t *s, int row, int col, int64_t entity)
{
    int ret = -1;
    cell_t *e;
    if (!s || row < 0 || col < 0 || row >= s->row || col >= s->col) return -1;
    pthread_mutex_lock(&s->lock);
    e = s->roles + row * s->col + col;
    for (int k = 0; k < e->n; k++)
        if (e->ids[k] == entity)
        {
            e->ids[k] = e->ids[--e->n];
            ret = 0;
            break;
        }
    pthread_mutex_unlock(&s->lock);
    return ret;
}
