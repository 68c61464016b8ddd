/* Stands in for the game's native bike physics library "MadSkillsPhysics" (called through [DllImport] by
 * AllScripts/MadSkillsPhysics/MadSkillsPhysics.cs). A plain 2D simulation in height-map units (one column
 * wide; a row is ROW_HEIGHT high): the two wheel hubs and the rider are Verlet particles; the wheels roll on the track's
 * height map, pushed by the throttle, held back by the brake, the bike tilted by the lean; a rocket pushes
 * it along its axis. The rider or his head touching the ground is a crash. The 48 particles reported are
 * the wheel rims (0-15 rear, 16-31 front), the hubs (32, 33), the frame (34-39), the rider's limbs (40-45),
 * his torso (46) and head (47). C bool parameters of the C# side arrive as 4-byte ints. */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ROW_HEIGHT 0.0625f
#define WHEEL_RADIUS 0.4f
#define WHEELBASE 1.4f
#define RIDER_HEIGHT 1.0f
#define HEAD_HEIGHT 0.5f
#define GRAVITY 9.81f
#define BIKE_MASS 150.0f
#define SUBSTEPS 4
#define RIM_POINTS 16
#define NUM_PARTICLES 48

typedef struct {
	int xsize, ysize;
	float *heights;
} Track;

typedef struct {
	float x, y, px, py;
} Particle;

typedef struct {
	Track *track;
	float z;
	int turbo, easy, bikeClass;
	Particle rear, front, rider;
	float rearAngle, frontAngle, rearAngVel, frontAngVel;
	float rearPenetration, frontPenetration, rearStress, frontStress;
	int rearDown, frontDown, crashed, riderContact, torsoContact, finished;
	float riderDamp;
	float rocketInitialMagnitude, rocketInitialTime, rocketBoostMagnitude, rocketBoostTime;
} Bike;

static float GroundAt(const Track *t, float x)
{
	if (x <= 0) return t->heights[0];
	if (x >= t->xsize - 1) return t->heights[t->xsize - 1];
	int i = (int)x;
	float f = x - i;
	return t->heights[i] * (1 - f) + t->heights[i + 1] * f;
}

static float SlopeAt(const Track *t, float x)
{
	int i = (int)floorf(x);
	if (i < 0) i = 0;
	if (i > t->xsize - 2) i = t->xsize - 2;
	return i < 0 ? 0 : t->heights[i + 1] - t->heights[i];
}

Track *MadSkillsPhysics_CreateTrack(int xsize, int ysize, const int *heightData)
{
	Track *t = calloc(1, sizeof(Track));
	t->xsize = xsize < 1 ? 1 : xsize;
	t->ysize = ysize;
	t->heights = calloc(t->xsize, sizeof(float));
	for (int i = 0; i < xsize; ++i)
		t->heights[i] = ROW_HEIGHT * (heightData[i] < 0 ? 0 : heightData[i] > ysize ? ysize : heightData[i]);
	return t;
}

static void Place(Particle *p, float x, float y)
{
	p->x = p->px = x;
	p->y = p->py = y;
}

static void Axis(const Bike *b, float *ax, float *ay)
{
	float dx = b->front.x - b->rear.x, dy = b->front.y - b->rear.y;
	float len = sqrtf(dx * dx + dy * dy);
	*ax = len > 0 ? dx / len : 1;
	*ay = len > 0 ? dy / len : 0;
}

/* Where the rider sits when nothing moves him: above the middle of the frame, shifted by the lean. */
static void RiderRest(const Bike *b, float xLean, float yLean, float *x, float *y)
{
	float ax, ay;
	Axis(b, &ax, &ay);
	float along = 0.3f * xLean, up = RIDER_HEIGHT - 0.3f * (yLean < 0 ? -yLean : yLean);
	*x = (b->rear.x + b->front.x) * 0.5f + ax * along - ay * up;
	*y = (b->rear.y + b->front.y) * 0.5f + ay * along + ax * up;
}

void MadSkillsPhysics_ResetBike(Bike *b, float x, float y, int atStart, float startGatePosX)
{
	const Track *t = b->track;
	if (atStart) {
		/* A new run: the finish and any rocket are behind; a start gate holds the bike behind it. */
		b->finished = 0;
		b->rocketInitialTime = b->rocketBoostTime = 0;
		if (startGatePosX > 0 && x + WHEELBASE + WHEEL_RADIUS > startGatePosX)
			x = startGatePosX - WHEELBASE - WHEEL_RADIUS;
	}
	if (x < 0) x = 0;
	float angle = atan2f(GroundAt(t, x + WHEELBASE) - GroundAt(t, x), WHEELBASE);
	float ry = fmaxf(y, GroundAt(t, x) + WHEEL_RADIUS);
	float fx = x + WHEELBASE * cosf(angle), fy = ry + WHEELBASE * sinf(angle);
	if (fy < GroundAt(t, fx) + WHEEL_RADIUS) {
		ry += GroundAt(t, fx) + WHEEL_RADIUS - fy;
		fy = GroundAt(t, fx) + WHEEL_RADIUS;
	}
	Place(&b->rear, x, ry);
	Place(&b->front, fx, fy);
	float rx, rry;
	RiderRest(b, 0, 0, &rx, &rry);
	Place(&b->rider, rx, rry);
	b->rearAngle = b->frontAngle = b->rearAngVel = b->frontAngVel = 0;
	b->rearPenetration = b->frontPenetration = b->rearStress = b->frontStress = 0;
	b->rearDown = b->frontDown = b->crashed = b->riderContact = b->torsoContact = 0;
}

Bike *MadSkillsPhysics_CreateBike(Track *track, float bikePosZ, int turboIsEnabled, int isEasyMode, int bikeClass)
{
	Bike *b = calloc(1, sizeof(Bike));
	b->track = track;
	b->z = bikePosZ;
	b->turbo = turboIsEnabled;
	b->easy = isEasyMode;
	b->bikeClass = bikeClass;
	b->riderDamp = 0.5f;
	MadSkillsPhysics_ResetBike(b, 0, 0, 1, 0);
	return b;
}

void MadSkillsPhysics_SetRiderDamp(Bike *b, float damp)
{
	b->riderDamp = damp < 0 ? 0 : damp > 1 ? 1 : damp;
}

void MadSkillsPhysics_CrossedFinishLine(Bike *b)
{
	b->finished = 1;
}

void MadSkillsPhysics_UseRocket(Bike *b, float initialMagnitude, float initialDuration, float boostMagnitude, float boostDuration)
{
	b->rocketInitialMagnitude = initialMagnitude;
	b->rocketInitialTime = initialDuration;
	b->rocketBoostMagnitude = boostMagnitude;
	b->rocketBoostTime = boostDuration;
}

static void Integrate(Particle *p, float ax, float ay, float h)
{
	float vx = p->x - p->px, vy = p->y - p->py;
	p->px = p->x;
	p->py = p->y;
	p->x += vx * 0.999f + ax * h * h;
	p->y += vy * 0.999f + ay * h * h;
}

/* Keeps a wheel on the ground: pushes the hub out along the ground's normal, drops the speed into the
 * ground and drives or brakes it along the ground. Returns 1 when the wheel touches the ground. */
static int Roll(const Track *t, Particle *p, float drive, float brake, float h, float *penetration, float *stress, float *angVel)
{
	float s = SlopeAt(t, p->x), n = sqrtf(1 + s * s);
	float nx = -s / n, ny = 1 / n, tx = 1 / n, ty = s / n;
	float dist = (p->y - GroundAt(t, p->x)) / n;
	if (dist >= WHEEL_RADIUS)
		return 0;
	float pen = WHEEL_RADIUS - dist;
	if (pen > *penetration) *penetration = pen;
	p->x += nx * pen;
	p->y += ny * pen;
	float vx = p->x - p->px, vy = p->y - p->py;
	float vn = vx * nx + vy * ny;
	if (vn < 0) {
		p->px += nx * vn;
		p->py += ny * vn;
		if (-vn / h > *stress) *stress = -vn / h;
	}
	float vt = (vx * tx + vy * ty) / h;
	float dv = drive * h;
	if (brake > 0) dv -= (vt > 0 ? 1 : -1) * fminf(brake * h, fabsf(vt));
	p->px -= tx * dv * h;
	p->py -= ty * dv * h;
	*angVel = -(vt + dv) / WHEEL_RADIUS;
	return 1;
}

static void Constrain(Particle *a, Particle *b, float length)
{
	float dx = b->x - a->x, dy = b->y - a->y;
	float d = sqrtf(dx * dx + dy * dy);
	if (d <= 0) return;
	float k = (d - length) / d * 0.5f;
	a->x += dx * k; a->y += dy * k;
	b->x -= dx * k; b->y -= dy * k;
}

void MadSkillsPhysics_Step(Bike *b, float timesliceToRender, float xLean, float yLean, int isThrottling, int isBraking)
{
	const Track *t = b->track;
	float h = timesliceToRender / SUBSTEPS;
	int inControl = !b->crashed;
	float power = 6 + 0.8f * b->bikeClass + (b->turbo ? 2 : 0);
	float topSpeed = 14 + 1.5f * b->bikeClass + (b->turbo ? 3 : 0);
	b->rearStress = b->frontStress = b->rearPenetration = b->frontPenetration = 0;
	for (int step = 0; step < SUBSTEPS; ++step) {
		float ax, ay;
		Axis(b, &ax, &ay);
		float speed = ((b->rear.x - b->rear.px) * ax + (b->rear.y - b->rear.py) * ay) / h;
		float drive = inControl && !b->finished && isThrottling && speed < topSpeed ? power : 0;
		float brake = inControl && isBraking ? 12.0f : b->finished ? 2.0f : 0;

		/* Rocket: the first push, then the boost, along the bike's axis. */
		float rocket = 0;
		if (b->rocketInitialTime > 0) {
			rocket = b->rocketInitialMagnitude / BIKE_MASS;
			b->rocketInitialTime -= h;
		} else if (b->rocketBoostTime > 0) {
			rocket = b->rocketBoostMagnitude / BIKE_MASS;
			b->rocketBoostTime -= h;
		}

		/* Lean: turns the bike about its middle (the hubs pushed apart across its axis), more in the air; a hard lean
		 * on the ground lifts a wheel. */
		float turn = inControl ? xLean * (b->rearDown || b->frontDown ? 14.0f : 16.0f) : 0;
		Integrate(&b->rear, rocket * ax - ay * turn, rocket * ay - GRAVITY + ax * turn, h);
		Integrate(&b->front, rocket * ax + ay * turn, rocket * ay - GRAVITY - ax * turn, h);

		/* Rider: held to his seat by a spring, his motion against the bike's damped; a crashed rider falls. */
		if (inControl) {
			float rx, ry;
			RiderRest(b, xLean, yLean, &rx, &ry);
			float damp = 1 - 0.5f * b->riderDamp;
			float bvx = (b->rear.x - b->rear.px + b->front.x - b->front.px) * 0.5f;
			float bvy = (b->rear.y - b->rear.py + b->front.y - b->front.py) * 0.5f;
			float vx = bvx + (b->rider.x - b->rider.px - bvx) * damp, vy = bvy + (b->rider.y - b->rider.py - bvy) * damp;
			b->rider.px = b->rider.x - vx;
			b->rider.py = b->rider.y - vy;
			Integrate(&b->rider, (rx - b->rider.x) * 400, (ry - b->rider.y) * 400 - GRAVITY, h);
		} else {
			Integrate(&b->rider, 0, -GRAVITY, h);
		}

		for (int i = 0; i < 3; ++i)
			Constrain(&b->rear, &b->front, WHEELBASE);

		float rearAngVel = b->rearAngVel, frontAngVel = b->frontAngVel;
		int rearDown = b->rearDown = Roll(t, &b->rear, drive, brake, h, &b->rearPenetration, &b->rearStress, &rearAngVel);
		int frontDown = b->frontDown = Roll(t, &b->front, 0, brake * 0.5f, h, &b->frontPenetration, &b->frontStress, &frontAngVel);
		if (!rearDown) rearAngVel = drive > 0 ? rearAngVel - power * h : brake > 0 ? 0 : rearAngVel;
		if (!frontDown && brake > 0) frontAngVel = 0;
		b->rearAngVel = rearAngVel;
		b->frontAngVel = frontAngVel;
		b->rearAngle += rearAngVel * h;
		b->frontAngle += frontAngVel * h;

		/* The rider touching the ground: his torso (forgiven in easy mode) or his head is a crash. */
		float g = GroundAt(t, b->rider.x);
		if (b->rider.y < g) {
			b->rider.y = b->rider.py = g;
			b->rider.px = b->rider.x - (b->rider.x - b->rider.px) * 0.9f;
		}
		Axis(b, &ax, &ay);
		float hx = b->rider.x - ay * HEAD_HEIGHT, hy = b->rider.y + ax * HEAD_HEIGHT;
		b->torsoContact = b->rider.y - g < 0.25f;
		b->riderContact = hy - GroundAt(t, hx) < 0.1f;
		if (!b->finished && (b->riderContact || (b->torsoContact && !b->easy)))
			b->crashed = 1;
		inControl = !b->crashed;
	}
}

static void Put(float *p, int index, float x, float y)
{
	p[2 * index] = x;
	p[2 * index + 1] = y;
}

void MadSkillsPhysics_GetParticlePositions(Bike *b, int length, float *positions, int *hasCrashed,
	float *rearWheelAngVel, float *frontWheelAngVel, float *rearWheelTrackPenetration, float *frontWheelTrackPenetration,
	int *usesRocket, int *riderCollision, int *riderTorsoCollision, float *rearWheelMaxStress, float *frontWheelMaxStress)
{
	static const float frame[6][2] = { { 0.0f, 0.3f }, { 0.3f, 0.35f }, { 0.55f, 0.6f }, { 0.85f, 0.6f }, { 1.15f, 0.8f }, { 1.4f, 0.45f } };
	float p[2 * NUM_PARTICLES], ax, ay;
	Axis(b, &ax, &ay);
	for (int i = 0; i < RIM_POINTS; ++i) {
		float a = 6.2831853f * i / RIM_POINTS;
		Put(p, i, b->rear.x + WHEEL_RADIUS * cosf(b->rearAngle + a), b->rear.y + WHEEL_RADIUS * sinf(b->rearAngle + a));
		Put(p, RIM_POINTS + i, b->front.x + WHEEL_RADIUS * cosf(b->frontAngle + a), b->front.y + WHEEL_RADIUS * sinf(b->frontAngle + a));
	}
	Put(p, 32, b->rear.x, b->rear.y);
	Put(p, 33, b->front.x, b->front.y);
	for (int i = 0; i < 6; ++i)
		Put(p, 34 + i, b->rear.x + ax * frame[i][0] - ay * frame[i][1], b->rear.y + ay * frame[i][0] + ax * frame[i][1]);
	/* Limbs: feet on the pegs (35), knees, hands on the bars (38), elbows, hips and shoulders. */
	float hx = b->rider.x - ay * HEAD_HEIGHT, hy = b->rider.y + ax * HEAD_HEIGHT;
	float fx = p[2 * 35], fy = p[2 * 35 + 1], bx = p[2 * 38], by = p[2 * 38 + 1];
	Put(p, 40, fx, fy);
	Put(p, 41, (fx + b->rider.x) * 0.5f + ax * 0.2f, (fy + b->rider.y) * 0.5f + ay * 0.2f);
	Put(p, 42, bx, by);
	Put(p, 43, (bx + hx) * 0.5f, (by + hy) * 0.5f - 0.1f);
	Put(p, 44, b->rider.x - ax * 0.1f, b->rider.y - ay * 0.1f);
	Put(p, 45, (b->rider.x + hx) * 0.5f, (b->rider.y + hy) * 0.5f);
	Put(p, 46, b->rider.x, b->rider.y);
	Put(p, 47, hx, hy);
	memcpy(positions, p, sizeof(float) * 2 * (length < NUM_PARTICLES ? (length < 0 ? 0 : length) : NUM_PARTICLES));
	*hasCrashed = b->crashed;
	*rearWheelAngVel = b->rearAngVel;
	*frontWheelAngVel = b->frontAngVel;
	*rearWheelTrackPenetration = b->rearPenetration;
	*frontWheelTrackPenetration = b->frontPenetration;
	*usesRocket = b->rocketInitialTime > 0 || b->rocketBoostTime > 0;
	*riderCollision = b->riderContact;
	*riderTorsoCollision = b->torsoContact;
	*rearWheelMaxStress = b->rearStress;
	*frontWheelMaxStress = b->frontStress;
}

void MadSkillsPhysics_PrintParticleState(Bike *b, float x, float y, float z)
{
	float positions[2 * NUM_PARTICLES];
	int crashed, rocket, rider, torso;
	float f[6];
	MadSkillsPhysics_GetParticlePositions(b, NUM_PARTICLES, positions, &crashed, &f[0], &f[1], &f[2], &f[3], &rocket, &rider, &torso, &f[4], &f[5]);
	printf("MadSkillsPhysics bike crashed=%d rocket=%d finished=%d\n", crashed, rocket, b->finished);
	for (int i = 0; i < NUM_PARTICLES; ++i)
		printf("  particle %2d: %9.3f %9.3f %9.3f\n", i, positions[2 * i] - x, positions[2 * i + 1] - y, b->z - z);
	fflush(stdout);
}
