using Stopwatch = System.Diagnostics.Stopwatch;
using Debug = UnityEngine.Debug;
using Random = System.Random;
using Color = UnityEngine.Color;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

public class TopologyOptimization_DSimple : TopologyOptimizationGame {

	/**Flag indicating if computation is running */
	private volatile bool running = false;
	/**Flag to stop computation permanently */
	private volatile bool destroyed = false;
	/**Number of FE elements in x-direction */
	private int nex;
	/**Number of FE elements in y-direction */
	private int ney;

	/**Number of nodes in x-direction */
	private int nx;
	/**Number of nodes in y-direction */
	private int ny;
	/**Total number of degrees of freedom */
	private int ndof;
	/**Number of design parameters */
	private int ndes;
	/**Iteration number with respect to optimization algorithm */
	private int itercount;
	/**SIMP penalization exponent */
	private double penal;
	/**Objective function */
	private double f;
	/**Constraint function */
	private double g;
	/**Physical density for each finite element */
	private double[] rhoPhys;
	/**Strain energy scaled by physical density for each finite element */
	private double[] rhoPhysStrain;

	/**Displacement vector for each load case*/
	private double[][] u;
	/**Loads for each load case*/
	private double[][] F;
	/**Local stiffness matrix*/
	private double[] KE;

	/**Global stiffness matrix*/
	private DMatrixCCS KK;
	/**Sparse matrix decomposition*/
	private DSparseLDL LDL;

	/**Elements set to 0 previous to the optimization */
	private PassiveElements passiveBlock;
	/**Maximum Young modulus for element */
	private double Emax;
	/**Minimum Young modulus for element */
	private double Emin;

	private TopologyOptimizationComponentData[] loads = new TopologyOptimizationComponentData[0];
	private TopologyOptimizationComponentData[] supports = new TopologyOptimizationComponentData[0];
	/** All load cases that are active */
	private int[] activeLoadCases = new int[1] { 0 };
	private List<int> newLoadCases = new List<int>();

	private uint loop = 0;

	private Stopwatch iterationTimer = new System.Diagnostics.Stopwatch();

	public TopologyOptimization_DSimple(NotifyUpdateObjectiveFunction notifyUpdateObjectiveFunction, GetUpdatedTopologyElementDensity getUpdatedTopologyElementDensity, Log log, Log logError) {
		this.notifyUpdateObjectiveFunction = notifyUpdateObjectiveFunction;
		this.getUpdatedTopologyElementDensity = getUpdatedTopologyElementDensity;
		this.log = log;
		this.logError = logError;
	}

	public override void Init(TopologyOptimizationConfig config, TopologyOptimizationComponentData[] loads, TopologyOptimizationComponentData[] supports, int numberOfLoadCases ,PassiveElements blocks) {

		int nelx = config.TextureWidth;
		int nely = config.TextureHeight;
		int ndopt = config.Ndopt;
		int ndvis = config.Ndvis;

		if (ndopt != 1) {
			Debug.LogError("Only ndopt == 1 is supported");
		}

		//number of elem on each axis
		this.nex = nelx;
		this.ney = nely;
		penal = 3.0;
		Emax = 1.0;
		// Minimum stiffness of elements set to 0
		Emin = 1e-13f;

		// number of nodes in each axis that constitute the elements
		nx = nex + 1;
		ny = ney + 1;
		// number of degrees of freedom = 2 * number of nodes, nodes have 2 DOF (x, y)
		ndof = 2 * nx * ny;
		ndes = nex * ney;

		this.rhoPhys = new double[ndes];
		rhoPhysStrain = new double[ndes];

		u = new double[numberOfLoadCases][];
		F = new double[numberOfLoadCases][];
		for (int l = 0; l < numberOfLoadCases; l++) {
			u[l] = new double[ndof];
			F[l] = new double[ndof];
		}

		KK = new DMatrixCCS(ndof, ndof);
		LDL = new DSparseLDL(ndof);
		KE = TopologyOptimizationElementStiffnessMatrix.CreateDElementStiffnessMatrix(1);

		UpdateSettings(loads, supports, blocks, config);
	}

	public override string GetName() {
		return "DSparse";
	}

	public override void EvaluateObjective() {
		if (destroyed) { return; }

		running = true;
		while (running) {
			iterationTimer.Restart();
			TopologyOptimizationGameData request = getUpdatedTopologyElementDensity();

			if (request == null) {
				Thread.Sleep(300);
				continue;
			}
			Array.Copy(request.elementDensities, rhoPhys, rhoPhys.Length);

			// Setup and solve FE problem
			loop += 1;
			itercount += 1;

			SolveStateCHOL(loop);

			// Objective and sensitivity
			SetObjective();

			iterationTimer.Stop();
			CreateAndPublishEvalResult(rhoPhys, iterationTimer.ElapsedMilliseconds, request);
			iterationTimer.Reset();
		}
	}

	private void CreateAndPublishEvalResult(double[] updatedData, long time, TopologyOptimizationGameData requestData) {
		Color[] colors = new Color[ndes];
		double max = ArrayExt.Max(rhoPhysStrain);
		
		// from left to right
		for (int x = 0; x < nex; x++) {
			// from bottom to top
			for (int y = 0; y < ney; y++) {
				if (rhoPhys[x * ney + y] == 1.0) {
					double v = Math.Pow(rhoPhysStrain[x * ney + y] / max, 0.5);
					colors[x + y * nex] = ColorExt.GetJetColor((float)v);
				}
			}
		}
		notifyUpdateObjectiveFunction(new TopologyOptimizationGameResult((float)f, null, colors, (float)max, time, requestData));
	}

	private void SetObjective() {
		//Sensitivity
		f = 0;
		ArrayExt.Fill(rhoPhysStrain, 0);
		for (int ely = 0; ely < ney; ely++) {
			for (int elx = 0; elx < nex; elx++) {
				int n1 = ny * elx + ely;
				int n2 = ny * (elx + 1) + ely;
				int[] edof = new[] { 2 * n1, 2 * n1 + 1, 2 * n2, 2 * n2 + 1, 2 * n2 + 2, 2 * n2 + 3, 2 * n1 + 2, 2 * n1 + 3 };

				double v;
				int el = 0;
				int ely_nely_elx = ely + elx * ney;
				v = rhoPhys[ely_nely_elx];
				v = Emin + Math.Pow(v, penal) * (Emax - Emin);
				foreach (var lc in activeLoadCases) {
					double s = 0;
					for (int k = 0; k < 8; k++) {
						for (int l = 0; l < 8; l++) {
							s += u[lc][edof[k]] * KE[(k + el * 8) * 8 + l] * u[lc][edof[l]];
						}
					}
					if (s < 0) { s = 0; }
					f += v * s;
					rhoPhysStrain[ely_nely_elx] += v * s;
				}
				el++;
			}
		}
	}

	private void Swap(ref double[] a, ref double[] b) {
		double[] c = a;
		a = b;
		b = c;
	}
	
	private void SolveStateCHOL(uint loop) {
		foreach (var activeLoadCase in activeLoadCases) {
			ArrayExt.Fill(u[activeLoadCase], 0.0);
			ArrayExt.Fill(F[activeLoadCase], 0.0);
		}

		// Setup load Vector
		for (int i = 0; i < loads.Length; i++) {
			int index = 2 * (loads[i].positionX * ny + loads[i].positionY);
			int index2 = index + 1;
			F[loads[i].loadId][index] += loads[i].directionX;
			F[loads[i].loadId][index2] += loads[i].directionY;
		}

		// Setup Support Vector
		int[] fixed_idx = new int[supports.Length];
		for (int i = 0; i < supports.Length; i++) {
			int index = 2 * (supports[i].positionX * ny + supports[i].positionY) + (int)supports[i].directionX;
			fixed_idx[i] = index;
		}

		// Assemble to get total stiffness matrix
		Assemble();
		// set dirichlet conditions
		double K_LARGE = 1 * 1E9;
		for (int i = 0; i < fixed_idx.Length; i++) {
			KK.AddValue(fixed_idx[i], fixed_idx[i], K_LARGE);
		}

		// solve
		if (loop == 1) {
			LDL.Symbolic(KK);
		}

		LDL.Factorize(KK);

		// solve
		foreach (var activeLoadCase in activeLoadCases) {
			LDL.Solve(F[activeLoadCase]);
		}

		foreach (var activeLoadCase in activeLoadCases) {
			var t = F[activeLoadCase];
			F[activeLoadCase] = u[activeLoadCase];
			u[activeLoadCase] = t;
		}
	}

	/** Distribution of element stiffness matrices */
	private void Assemble() {
		KK.SetZero();

		if (!passiveBlock.HasPassiveVoid()) {
			double emin = this.Emin;
			for (int elx = 0; elx < nex; elx++) {
				for (int ely = 0; ely < ney; ely++) {
					int n1 = ny * elx + ely;
					int n2 = ny * (elx + 1) + ely;

					int[] edofVec = new[] { 2 * n1, 2 * n1 + 1, 2 * n2, 2 * n2 + 1, 2 * n2 + 2, 2 * n2 + 3, 2 * n1 + 2, 2 * n1 + 3 };

					int el = 0;
					int ely_nely_elx = ely + elx * ney;
					double v = emin + Math.Pow(rhoPhys[ely_nely_elx], penal) * (Emax - emin);

					for (int k = 0; k < 8; k++) {
						for (int l = 0; l < 8; l++) {
							double val = v * KE[(k + el * 8) * 8 + l];
							KK.AddValue(edofVec[k], edofVec[l], val);
						}
					}
					el++;
				}
			}
		} else {
			for (int elx = 0; elx < nex; elx++) {
				for (int ely = 0; ely < ney; ely++) {
					int n1 = ny * elx + ely;
					int n2 = ny * (elx + 1) + ely;
					int[] edofVec = new[] { 2 * n1, 2 * n1 + 1, 2 * n2, 2 * n2 + 1, 2 * n2 + 2, 2 * n2 + 3, 2 * n1 + 2, 2 * n1 + 3 };

					int el = 0;
					int ely_nely_elx = ely + elx * ney;

					var mask = (byte)passiveBlock.GetFineGridElement(ely_nely_elx);
					bool removedElement = (mask & (1 << 0)) == 1;

					var Emin = removedElement ? 1e-9f : this.Emin;
					double v = Emin + Math.Pow(rhoPhys[ely_nely_elx], penal) * (Emax - Emin);

					for (int k = 0; k < 8; k++) {
						for (int l = 0; l < 8; l++) {
							double val = v * KE[(k + el * 8) * 8 + l];
							KK.AddValue(edofVec[k], edofVec[l], val);
						}
					}
					el++;
				}
			}
		}
		KK.Assemble();
	}

	
	public override void Destroy() {
		this.running = false;
		this.destroyed = true;
	}

	protected void UpdateSettings(TopologyOptimizationComponentData[] loads, TopologyOptimizationComponentData[] supports, PassiveElements blocks, TopologyOptimizationConfig config) {
		this.loads = loads;
		this.supports = supports;

		passiveBlock = blocks;

		//set activeLoadCases
		newLoadCases.Clear();
		foreach (var load in loads) {
			if (!newLoadCases.Contains(load.loadId)) {
				newLoadCases.Add(load.loadId);
			}
		}

		if (activeLoadCases.Length == newLoadCases.Count) {
			newLoadCases.CopyTo(activeLoadCases);
		} else {
			activeLoadCases = newLoadCases.ToArray();
		}
	}
}
