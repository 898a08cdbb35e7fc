// TopOptApp3D: 3D SIMP compliance minimisation on hex8 elements (OC update, sensitivity filter,
// CHOLMOD with METIS ordering) and marching cubes of the densities, called by TopOptimizer3D.
#include <cholmod.h>
#include <algorithm>
#include <cmath>
#include <cstdint>
#include <cstdio>
#include <map>
#include <mutex>
#include <vector>
using std::vector;

namespace {
const double E0 = 1, Emin = 1e-9, nu = 0.3, penal = 3, xmin = 1e-3, moveLimit = 0.2;
int mcInterpolation = 1;

double KE[24][24];
struct KEInit {
  KEInit() {
    double g[2] = {0.5 - 0.5 / std::sqrt(3.0), 0.5 + 0.5 / std::sqrt(3.0)}, f = E0 / ((1 + nu) * (1 - 2 * nu));
    double D[6][6] = {};
    for (int i = 0; i < 3; i++) {
      for (int j = 0; j < 3; j++) D[i][j] = f * (i == j ? 1 - nu : nu);
      D[i + 3][i + 3] = f * (1 - 2 * nu) / 2;
    }
    for (int q = 0; q < 8; q++) {
      double p[3] = {g[q & 1], g[q >> 1 & 1], g[q >> 2 & 1]}, B[6][24] = {};
      for (int c = 0; c < 8; c++) {
        double d[3];
        for (int a = 0; a < 3; a++) {
          d[a] = 1;
          for (int b = 0; b < 3; b++) {
            int o = c >> b & 1;
            d[a] *= b == a ? (o ? 1 : -1) : (o ? p[b] : 1 - p[b]);
          }
        }
        for (int a = 0; a < 3; a++) B[a][3 * c + a] = d[a];
        B[3][3 * c] = d[1]; B[3][3 * c + 1] = d[0];
        B[4][3 * c + 1] = d[2]; B[4][3 * c + 2] = d[1];
        B[5][3 * c] = d[2]; B[5][3 * c + 2] = d[0];
      }
      for (int i = 0; i < 24; i++)
        for (int j = 0; j < 24; j++) {
          double s = 0;
          for (int k = 0; k < 6; k++)
            for (int l = 0; l < 6; l++) s += B[k][i] * D[k][l] * B[l][j];
          KE[i][j] += s / 8;
        }
    }
  }
} keInit;

// Marching-cubes cases, built from the cube's faces: on each face a segment joins the edge where the
// boundary walk enters the inside to the next edge where it leaves, so ambiguous faces are split the
// same way in both neighbouring cells and the surface stays closed. An edge is coded baseCorner*3+axis.
vector<int> mcCases[256];
struct MCInit {
  MCInit() {
    for (int cfg = 0; cfg < 256; cfg++) {
      int next[24];
      std::fill(next, next + 24, -1);
      for (int a = 0; a < 3; a++)
        for (int s = 0; s < 2; s++) {
          int u = (a + 1) % 3, v = (a + 2) % 3, cyc[4], du[4] = {0, 1, 1, 0}, dv[4] = {0, 0, 1, 1}, code[4], enter[4];
          for (int k = 0; k < 4; k++) cyc[s ? k : 3 - k] = s << a | du[k] << u | dv[k] << v;
          for (int k = 0; k < 4; k++) {
            int p = cyc[k], q = cyc[(k + 1) % 4], in = cfg >> q & 1;
            code[k] = (cfg >> p & 1) == in ? -1 : std::min(p, q) * 3 + ((p ^ q) >> 1);
            enter[k] = in;
          }
          for (int k = 0; k < 4; k++)
            if (code[k] >= 0 && enter[k])
              for (int m = 1; m < 4; m++) {
                int n = (k + m) % 4;
                if (code[n] >= 0 && !enter[n]) { next[code[k]] = code[n]; break; }
              }
        }
      bool seen[24] = {};
      for (int e = 0; e < 24; e++) {
        if (next[e] < 0 || seen[e]) continue;
        vector<int> loop;
        for (int f = e; !seen[f]; f = next[f]) { seen[f] = true; loop.push_back(f); }
        for (size_t i = 1; i + 1 < loop.size(); i++) mcCases[cfg].insert(mcCases[cfg].end(), {loop[0], loop[i + 1], loop[i]});
      }
    }
  }
} mcInit;

struct Solver {
  int nx = 0, ny = 0, nz = 0, nel = 0, nfree = 0, grid = -1;
  int64_t restartId = 0;
  float rmin = -1;
  bool ready = false, started = false, held = false;
  double volfrac = 0.5;
  vector<double> x, F;
  vector<char> passive, fixedDof;
  vector<int> freeOf, edof, kmap, hp, hi;
  vector<double> hw, hs;
  cholmod_common cm;
  cholmod_sparse* K = nullptr;
  cholmod_factor* L = nullptr;
  vector<int> mcIdx;
  vector<float> mcPos, mcNrm;
} S;

int node(int i, int j, int k) { return (i * (S.ny + 1) + j) * (S.nz + 1) + k; }

template <class F> void forBox(const double* d, F f) {
  int n[3] = {S.nx, S.ny, S.nz}, lo[3], hi[3];
  for (int a = 0; a < 3; a++) {
    lo[a] = std::max(0, (int)std::lround(d[a]));
    hi[a] = std::min(n[a], (int)std::lround(d[a]) + std::max(1, (int)std::lround(d[6 + a])) - 1);
  }
  for (int i = lo[0]; i <= hi[0]; i++)
    for (int j = lo[1]; j <= hi[1]; j++)
      for (int k = lo[2]; k <= hi[2]; k++) f(node(i, j, k));
}

void buildSystem() {
  if (S.L) cholmod_free_factor(&S.L, &S.cm);
  if (S.K) cholmod_free_sparse(&S.K, &S.cm);
  int ndof = 3 * (S.nx + 1) * (S.ny + 1) * (S.nz + 1);
  S.freeOf.assign(ndof, -1);
  S.nfree = 0;
  for (int d = 0; d < ndof; d++)
    if (!S.fixedDof[d]) S.freeOf[d] = S.nfree++;
  S.edof.resize(S.nel * 24);
  for (int i = 0, e = 0; i < S.nx; i++)
    for (int j = 0; j < S.ny; j++)
      for (int k = 0; k < S.nz; k++, e++)
        for (int c = 0; c < 8; c++)
          for (int a = 0; a < 3; a++) S.edof[e * 24 + 3 * c + a] = 3 * node(i + (c & 1), j + (c >> 1 & 1), k + (c >> 2 & 1)) + a;
  vector<vector<int>> cols(S.nfree);
  for (int e = 0; e < S.nel; e++)
    for (int i = 0; i < 24; i++)
      for (int j = 0; j < 24; j++) {
        int r = S.freeOf[S.edof[e * 24 + i]], c = S.freeOf[S.edof[e * 24 + j]];
        if (r >= 0 && c >= 0 && r <= c) cols[c].push_back(r);
      }
  size_t nnz = 0;
  for (auto& c : cols) {
    std::sort(c.begin(), c.end());
    c.erase(std::unique(c.begin(), c.end()), c.end());
    nnz += c.size();
  }
  S.K = cholmod_allocate_sparse(S.nfree, S.nfree, nnz, 1, 1, 1, CHOLMOD_REAL, &S.cm);
  int *Kp = (int*)S.K->p, *Ki = (int*)S.K->i;
  Kp[0] = 0;
  for (int c = 0; c < S.nfree; c++) {
    std::copy(cols[c].begin(), cols[c].end(), Ki + Kp[c]);
    Kp[c + 1] = Kp[c] + (int)cols[c].size();
  }
  S.kmap.assign(S.nel * 300, -1);
  for (int e = 0; e < S.nel; e++)
    for (int i = 0, m = 0; i < 24; i++)
      for (int j = i; j < 24; j++, m++) {
        int r = S.freeOf[S.edof[e * 24 + i]], c = S.freeOf[S.edof[e * 24 + j]];
        if (r < 0 || c < 0) continue;
        if (r > c) std::swap(r, c);
        S.kmap[e * 300 + m] = int(std::lower_bound(Ki + Kp[c], Ki + Kp[c + 1], r) - Ki);
      }
  S.L = cholmod_analyze(S.K, &S.cm);
  // The supports hold the structure when each rigid motion (3 translations, 3 rotations about the
  // centre) moves some fixed dof: the 6x6 Gram matrix of those motions on the fixed dofs has full rank.
  double G[6][6] = {}, g0[6];
  for (int d = 0; d < ndof; d++) {
    if (!S.fixedDof[d]) continue;
    int nd = d / 3, a = d % 3, p[3] = {nd / ((S.ny + 1) * (S.nz + 1)), nd / (S.nz + 1) % (S.ny + 1), nd % (S.nz + 1)};
    double q[3] = {p[0] - S.nx / 2.0, p[1] - S.ny / 2.0, p[2] - S.nz / 2.0}, r[6] = {};
    r[a] = 1;
    r[3 + (a + 1) % 3] = q[(a + 2) % 3];
    r[3 + (a + 2) % 3] = -q[(a + 1) % 3];
    for (int i = 0; i < 6; i++)
      for (int j = 0; j < 6; j++) G[i][j] += r[i] * r[j];
  }
  for (int i = 0; i < 6; i++) g0[i] = G[i][i];
  S.held = true;
  for (int k = 0; k < 6 && S.held; k++) {
    S.held = G[k][k] > 1e-9 * g0[k];
    for (int i = k + 1; i < 6 && S.held; i++)
      for (int j = k + 1; j < 6; j++) G[i][j] -= G[i][k] * G[k][j] / G[k][k];
  }
}

void buildFilter() {
  int r = (int)std::ceil(S.rmin) - 1;
  S.hp.assign(1, 0); S.hi.clear(); S.hw.clear(); S.hs.assign(S.nel, 0);
  for (int i = 0, e = 0; i < S.nx; i++)
    for (int j = 0; j < S.ny; j++)
      for (int k = 0; k < S.nz; k++, e++) {
        for (int a = std::max(i - r, 0); a <= std::min(i + r, S.nx - 1); a++)
          for (int b = std::max(j - r, 0); b <= std::min(j + r, S.ny - 1); b++)
            for (int c = std::max(k - r, 0); c <= std::min(k + r, S.nz - 1); c++) {
              double w = S.rmin - std::sqrt(double((i - a) * (i - a) + (j - b) * (j - b) + (k - c) * (k - c)));
              if (w <= 0) continue;
              S.hi.push_back((a * S.ny + b) * S.nz + c);
              S.hw.push_back(w);
              S.hs[e] += w;
            }
        if (S.hs[e] == 0) { S.hi.push_back(e); S.hw.push_back(1); S.hs[e] = 1; }
        S.hp.push_back((int)S.hi.size());
      }
}

int fail(char* msg, int code, const char* text) {
  std::snprintf(msg, 255, "%s", text);
  S.ready = false;
  return code;
}

void marchingCubes(const int* sym, float thr) {
  int n[3] = {S.nx, S.ny, S.nz}, P[3] = {S.nx + 4, S.ny + 4, S.nz + 4};
  vector<float> v(P[0] * P[1] * P[2]);
  for (int i = 0; i < P[0]; i++)
    for (int j = 0; j < P[1]; j++)
      for (int k = 0; k < P[2]; k++) {
        int p[3] = {i - 2, j - 2, k - 2};
        bool out = false;
        for (int a = 0; a < 3; a++) {
          if (p[a] < 0) { if (sym[a] < 0) p[a] = std::min(-1 - p[a], n[a] - 1); else out = true; }
          if (p[a] >= n[a]) { if (sym[a] > 0) p[a] = std::max(2 * n[a] - 1 - p[a], 0); else out = true; }
        }
        v[(i * P[1] + j) * P[2] + k] = out ? 0.f : (float)S.x[(p[0] * S.ny + p[1]) * S.nz + p[2]];
      }
  auto at = [&](const int* p) { return v[((p[0] + 2) * P[1] + p[1] + 2) * P[2] + p[2] + 2]; };
  auto grad = [&](const int* p, float* g) {
    for (int a = 0; a < 3; a++) {
      int q[3] = {p[0], p[1], p[2]}, r[3] = {p[0], p[1], p[2]};
      q[a]++; r[a]--;
      g[a] = (at(q) - at(r)) / 2;
    }
  };
  vector<int> vid(P[0] * P[1] * P[2] * 3, -1);
  S.mcIdx.clear(); S.mcPos.clear(); S.mcNrm.clear();
  for (int i = -1; i < n[0]; i++)
    for (int j = -1; j < n[1]; j++)
      for (int k = -1; k < n[2]; k++) {
        int cfg = 0;
        for (int c = 0; c < 8; c++) {
          int p[3] = {i + (c & 1), j + (c >> 1 & 1), k + (c >> 2 & 1)};
          if (at(p) > thr) cfg |= 1 << c;
        }
        for (int code : mcCases[cfg]) {
          int b = code / 3, a = code % 3, p[3] = {i + (b & 1), j + (b >> 1 & 1), k + (b >> 2 & 1)};
          int& id = vid[(((p[0] + 2) * P[1] + p[1] + 2) * P[2] + p[2] + 2) * 3 + a];
          if (id < 0) {
            int q[3] = {p[0], p[1], p[2]};
            q[a]++;
            float va = at(p), vb = at(q), t = mcInterpolation ? (thr - va) / (vb - va) : 0.5f, ga[3], gb[3], pos[3], nr[3], len = 0;
            grad(p, ga); grad(q, gb);
            for (int d = 0; d < 3; d++) {
              pos[d] = p[d] + (d == a ? t : 0);
              nr[d] = ga[d] + t * (gb[d] - ga[d]);
              if ((sym[d] < 0 && pos[d] < -0.5f) || (sym[d] > 0 && pos[d] > n[d] - 0.5f)) { pos[d] = sym[d] < 0 ? -0.5f : n[d] - 0.5f; nr[d] = 0; }
            }
            for (int d = 0; d < 3; d++) len += nr[d] * nr[d];
            len = len > 0 ? 1 / std::sqrt(len) : 0;
            id = (int)S.mcPos.size() / 3;
            for (int d = 0; d < 3; d++) { S.mcPos.push_back(pos[d]); S.mcNrm.push_back(nr[d] * len); }
          }
          S.mcIdx.push_back(id);
        }
      }
}
}  // namespace

// Held while a call works on the solver, and for good once the process exits, so that a solver
// thread still running then waits instead of using the libraries that exit tears down.
std::mutex& busy = *new std::mutex;
struct ExitGuard { ~ExitGuard() { busy.lock(); } } exitGuard;

extern "C" {
int topOptApp3DVersion() { return 1; }

void setMCInterpolation(int interpolationType) { mcInterpolation = interpolationType; }

int initTopOpt(int nelx, int nely, int nelz, double volumeConstraint, int numberOfLoads, const double* load, int numberOfSupports,
               const double* support, int64_t restartId, float rmin, const short* passiveElements, char* debugMsg) {
  std::lock_guard<std::mutex> lock(busy);
  debugMsg[0] = 0;
  if (nelx < 1 || nely < 1 || nelz < 1) return fail(debugMsg, 4, "Invalid resolution");
  if (!S.started) { cholmod_start(&S.cm); S.cm.nmethods = 1; S.cm.method[0].ordering = CHOLMOD_METIS; S.started = true; }
  S.nx = nelx; S.ny = nely; S.nz = nelz; S.nel = nelx * nely * nelz;
  int ndof = 3 * (nelx + 1) * (nely + 1) * (nelz + 1);
  vector<char> fixedDof(ndof, 0);
  for (int s = 0; s < numberOfSupports; s++) {
    const double* d = support + 9 * s;
    forBox(d, [&](int nd) { for (int a = 0; a < 3; a++) if (d[3 + a] != 0) fixedDof[3 * nd + a] = 1; });
  }
  S.F.assign(ndof, 0);
  for (int l = 0; l < numberOfLoads; l++) {
    const double* d = load + 9 * l;
    forBox(d, [&](int nd) { for (int a = 0; a < 3; a++) S.F[3 * nd + a] += d[3 + a]; });
  }
  bool loaded = false, held = false, anyFixed = false;
  for (int d = 0; d < ndof; d++) {
    anyFixed |= fixedDof[d] != 0;
    if (S.F[d] != 0) (fixedDof[d] ? held : loaded) = true;
  }
  if (!loaded) return fail(debugMsg, held ? 2 : 1, held ? "Loads are held by supports only" : "No loads");
  if (!anyFixed) return fail(debugMsg, 3, "No supports");
  bool newGrid = S.grid != (nelx * 1024 + nely) * 1024 + nelz;
  S.grid = (nelx * 1024 + nely) * 1024 + nelz;
  if (newGrid || fixedDof != S.fixedDof || !S.K) { S.fixedDof.swap(fixedDof); buildSystem(); }
  if (newGrid || rmin != S.rmin) { S.rmin = rmin; buildFilter(); }
  if (newGrid || restartId != S.restartId) S.x.assign(S.nel, volumeConstraint);
  S.restartId = restartId;
  S.volfrac = volumeConstraint;
  S.passive.assign(S.nel, 0);
  for (int p = 0; p < passiveElements[0]; p++) {
    const short* d = passiveElements + 1 + 4 * p;
    if (d[0] >= 0 && d[1] >= 0 && d[2] >= 0 && d[0] < nelx && d[1] < nely && d[2] < nelz) S.passive[(d[0] * nely + d[1]) * nelz + d[2]] = (char)d[3];
  }
  for (int e = 0; e < S.nel; e++) S.x[e] = S.passive[e] == 1 ? 0 : S.passive[e] == 2 ? 1 : std::max(xmin, S.x[e]);
  S.ready = true;
  std::snprintf(debugMsg, 255, "%d x %d x %d elements, %d free dofs", nelx, nely, nelz, S.nfree);
  return 0;
}

int iterateTopOptMC(const int* symmetry, float visualizeTreshold, float* outDensities, float* objectiveFunction, int* mcDataSizeOut,
                    char* debugMsg, int* errorMsg) {
  std::lock_guard<std::mutex> lock(busy);
  debugMsg[0] = 0;
  errorMsg[0] = 0;
  if (!S.ready) return errorMsg[0] = fail(debugMsg, 1, "Not initialized");
  double* Kx = (double*)S.K->x;
  std::fill(Kx, Kx + S.K->nzmax, 0.0);
  double KEu[300];
  for (int i = 0, m = 0; i < 24; i++)
    for (int j = i; j < 24; j++) KEu[m++] = KE[i][j];
  for (int e = 0; e < S.nel; e++) {
    double s = Emin + std::pow(S.x[e], penal) * (E0 - Emin);
    for (int m = 0; m < 300; m++)
      if (S.kmap[e * 300 + m] >= 0) Kx[S.kmap[e * 300 + m]] += s * KEu[m];
  }
  cholmod_dense* b = cholmod_zeros(S.nfree, 1, CHOLMOD_REAL, &S.cm);
  for (size_t d = 0; d < S.F.size(); d++)
    if (S.freeOf[d] >= 0) ((double*)b->x)[S.freeOf[d]] = S.F[d];
  cholmod_factorize(S.K, S.L, &S.cm);
  if (S.cm.status != CHOLMOD_OK || !S.held) {
    cholmod_free_dense(&b, &S.cm);
    errorMsg[0] = 1;
    std::snprintf(debugMsg, 255, "The supports do not hold the structure");
    return 1;
  }
  cholmod_dense* u = cholmod_solve(CHOLMOD_A, S.L, b, &S.cm);
  const double* ur = (const double*)u->x;
  vector<double> dc(S.nel), dcf(S.nel), xn(S.x);
  double c = 0;
  for (int e = 0; e < S.nel; e++) {
    double ue[24], ce = 0;
    for (int i = 0; i < 24; i++) {
      int r = S.freeOf[S.edof[e * 24 + i]];
      ue[i] = r < 0 ? 0 : ur[r];
    }
    for (int i = 0; i < 24; i++)
      for (int j = 0; j < 24; j++) ce += ue[i] * KE[i][j] * ue[j];
    c += (Emin + std::pow(S.x[e], penal) * (E0 - Emin)) * ce;
    dc[e] = -penal * std::pow(S.x[e], penal - 1) * (E0 - Emin) * ce;
  }
  cholmod_free_dense(&u, &S.cm);
  cholmod_free_dense(&b, &S.cm);
  for (int e = 0; e < S.nel; e++) {
    double s = 0;
    for (int k = S.hp[e]; k < S.hp[e + 1]; k++) s += S.hw[k] * S.x[S.hi[k]] * dc[S.hi[k]];
    dcf[e] = s / (S.hs[e] * std::max(1e-3, S.x[e]));
  }
  double l1 = 0, l2 = 1e9, vol = 0;
  for (int it = 0; it < 200 && (l2 - l1) / (l1 + l2) > 1e-3; it++) {
    double lmid = (l1 + l2) / 2;
    vol = 0;
    for (int e = 0; e < S.nel; e++) {
      if (!S.passive[e]) {
        double xe = S.x[e] * std::sqrt(std::max(0.0, -dcf[e]) / lmid);
        xn[e] = std::max(xmin, std::max(S.x[e] - moveLimit, std::min(1.0, std::min(S.x[e] + moveLimit, xe))));
      }
      vol += xn[e];
    }
    (vol > S.volfrac * S.nel ? l1 : l2) = lmid;
  }
  double change = 0;
  for (int e = 0; e < S.nel; e++) {
    change = std::max(change, std::fabs(xn[e] - S.x[e]));
    outDensities[e] = (float)xn[e];
  }
  S.x.swap(xn);
  objectiveFunction[0] = (float)c;
  marchingCubes(symmetry, visualizeTreshold);
  mcDataSizeOut[0] = (int)S.mcIdx.size();
  mcDataSizeOut[1] = (int)S.mcPos.size();
  mcDataSizeOut[2] = (int)S.mcNrm.size();
  std::snprintf(debugMsg, 255, "c %.4g vol %.4f change %.4f", c, vol / S.nel, change);
  return 0;
}

void getMarchingCubeData(int* indicesOut, float* verticesOut, float* normalsOut) {
  std::lock_guard<std::mutex> lock(busy);
  std::copy(S.mcIdx.begin(), S.mcIdx.end(), indicesOut);
  std::copy(S.mcPos.begin(), S.mcPos.end(), verticesOut);
  std::copy(S.mcNrm.begin(), S.mcNrm.end(), normalsOut);
}

void initBulletShape(int instanceid, int indexCount, const int* indices, int vertexCount, const float* vertices) {
  static std::map<int, std::pair<vector<int>, vector<float>>> shapes;
  shapes[instanceid] = {vector<int>(indices, indices + indexCount), vector<float>(vertices, vertices + 3 * vertexCount)};
}
}
