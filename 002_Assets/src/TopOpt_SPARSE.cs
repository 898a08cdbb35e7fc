/*
 * Runs a 2D SIMP topology optimization on a grid of nex by ney bilinear plane-stress elements,
 * each split into nd by nd design cells, and turns the result into a grayscale array. Init sizes
 * every array, builds the per-cell element stiffness blocks and both filter matrices, then stores
 * loads and supports through UpdateSettings. OptimizeTopology then loops until Destroy clears
 * running. Each iteration assembles and factors the sparse stiffness matrix, solves for
 * displacements, computes compliance and its sensitivities, filters them with H1, updates
 * densities by optimality criteria, filters the densities, and projects them onto a grid ndv times
 * finer, smoothed by H2, for colorArray. An error string stops iterating until UpdateSettings
 * clears it.
 */
using System;
using System.Threading;
using UnityEngine;

public class TopOpt_SPARSE : TopologyOptimization {
	/// <summary>
	/// Display values, one per display cell, stored as 1 minus the projected density with x as the
	/// fast index.
	/// </summary>
	float[] colorArray;

	/// <summary>
	/// Marked volatile so that a write made from another thread, as in Destroy, is seen by the
	/// loops in OptimizeTopology.
	/// </summary>
	volatile bool running = false;
	volatile bool destroyed = false;

	/// <summary>
	/// updated is set after each iteration's colorArray write; objUpdated is false only while
	/// SetObjectivePlusSens is recomputing f and the sensitivities.
	/// </summary>
	bool updated = false;
	bool objUpdated = false;

	/// <summary>
	/// True when the largest density change of the last iteration fell below 0.001, in which case
	/// the loop sleeps between iterations.
	/// </summary>
	bool runningSlowmotion = false;

	/// <summary>
	/// Replaced as a whole by UpdateSettings; while empty, the loops over them do nothing.
	/// </summary>
	TopologyOptimizationComponentData[] forces = new TopologyOptimizationComponentData[0];
	TopologyOptimizationComponentData[] supports = new TopologyOptimizationComponentData[0];

	// DISCRETIZATION
	int nex ; // number of elements X
	int ney ; // number of elements Y
	/// <summary>
	/// Node counts are one more than element counts; nodes are numbered column by column, ny per
	/// column, and node n owns freedoms 2n (x) and 2n+1 (y).
	/// </summary>
	int nx ;  // number of nodes X
	int ny ;  // number of nodes Y

	int ndof ;
	int nd ; // discretization control pts.
	int ndv ; // visualzation control pts.

	/// <summary>
	/// ndes counts design cells (nex*nd by ney*nd) and ndesVis display cells; for nex=4, ney=3,
	/// nd=2, ndv=3 that is 48 and 432.
	/// </summary>
	int ndes ;
	int ndesVis ;

	/// <summary>
	/// heaviProj equal to 1 turns on the tanh projection of display densities; loop restarts at 1
	/// after each error stop, itercount counts alongside.
	/// </summary>
	int heaviProj ;
	int itercount ;

	// SETTINGS
	float volfrac ; // volume fraction
	/// <summary>
	/// Filter radius in design cells; Init multiplies the base radius by nd so it spans the same
	/// width in elements at any nd.
	/// </summary>
	float rmin ;
	float penal ; // = 3				% penalization of SIMP
	/// <summary>
	/// Display filter radius in display cells, equal to ndv.
	/// </summary>
	float rminVis ;

	// OPTIMIZATION VARIABLES
	float  f ;
	/// <summary>
	/// f is the compliance, summed over cells as Ee·uᵀKEu, f_old the previous value; g is
	/// sum(rhoPhys)/(volfrac·ndes) − 1, positive when over the volume budget.
	/// </summary>
	float  f_old ;
	float  g ;

	/// <summary>
	/// Design-cell arrays are y-fast: cell (x, y) sits at y + x*ney*nd. rho is the OC variable,
	/// rhoPhys its filtered form used in the analysis, rhoold the copy taken at the start of each
	/// iteration.
	/// </summary>
	float[] rhoPhys ; // physical densities
	float[] rho ;
	float[] rhoold ;
	/// <summary>
	/// Display-grid densities in the same y-fast layout, ney*nd*ndv per column; rhoVisSmooth holds
	/// the H2-smoothed and projected values.
	/// </summary>
	float[] rhoVis ;
	float[] rhoVisSmooth ;

	/// <summary>
	/// One entry per degree of freedom; SolveStateCHOL builds the load in F, solves and copies the
	/// result into u.
	/// </summary>
	float[] u ;
	float[] F ;

	/// <summary>
	/// 64*nd*nd floats: one row-major 8x8 block per design cell of an element, block index y*nd + x
	/// of the cell inside the element.
	/// </summary>
	float[] KE ; // single element stiffness

	/// <summary>
	/// df is the compliance sensitivity per design cell, never positive as written, dg the constant
	/// volume sensitivity; the Smooth arrays receive H1 products before division by Hs1.
	/// </summary>
	float[] df; // sensitivities
	float[] dg;
	float[] dfSmooth;
	float[] dgSmooth;

	// LINEAR SOLVER
	MatrixCCS KK ; // stiffness matrix
	SparseLDL LDL ;

	/// <summary>
	/// H1 holds weights rmin minus distance between design cells and Hs1 its row sums, so H1·x
	/// divided by Hs1 is a weighted average; H2 and Hs2 do the same on the display grid.
	/// </summary>
	MatrixCCS H1; // FILTER MATRIX
	float[] Hs1;

	MatrixCCS H2;
	float[] Hs2;

	/// <summary>
	/// OC's trial densities for the current multiplier, copied into rho once bisection ends.
	/// </summary>
	float[] rhonew ;

	TopologyOptimization.FilterType filter;

	// ELASTIC PROPERTIES
	float Emax ;
	/// <summary>
	/// Cell modulus is Emin + rho^penal·(Emax−Emin), so even a void cell keeps 1% stiffness.
	/// </summary>
	float Emin ;

	int loop ;

	/// <summary>
	/// currentError, once set, halts the inner loop until UpdateSettings resets it; anyError is
	/// cleared at each check and set with the same message.
	/// </summary>
	private string currentError;
	private string anyError;


	/// <summary>
	/// Only stores the callbacks; Init must run before OptimizeTopology, since every array is
	/// allocated there.
	/// </summary>
	public TopOpt_SPARSE (
		NotifyUpdate notifyUpdate, 
		GetUpdatedTopologyData getUpdatedTopologyData, 
		Log log,
		Log logError
	)  {
		this.notifyUpdate = notifyUpdate;
		this.getUpdatedTopologyData =  getUpdatedTopologyData;
		this.log = log;
		this.logError = logError;
	}
	
    /// <summary>
    /// TextureWidth and TextureHeight give the element counts, Ndopt and Ndvis the two subdivision
    /// factors. Returns currentError, which UpdateSettings has just set to null.
    /// </summary>
    public string Init(
		TopologyOptimizationConfig config,
		TopologyOptimizationComponentData[] forces,
		TopologyOptimizationComponentData[] supports,
		float volfrac,
		int numberOfLoadcases,
		PassiveElements blocks
	)  {
  		int nx = config.TextureWidth;
		int ny = config.TextureHeight;
		int nd = config.Ndopt;
		int ndv = config.Ndvis;

		this.volfrac = volfrac;
		this.nex = nx;
		this.ney = ny;
		this.rmin = 1.3f;

		// An 18 by 14 element grid uses a base radius of 1.4 instead of 1.3.
		if (nx == 18 && ny == 14) {
			Debug.Log("SETTING RMIN TO SOMETHING ELSE");
			rmin = 1.4f;
		}

		// With nd=2 the radius becomes 2.6 design cells, still 1.3 elements wide.
		rmin = rmin * nd;
		rminVis = ndv;

		penal = 3f;
		heaviProj = 1;
		filter = FilterType.Sens;
		Emax = 1f;
		Emin = 0.01f;

		// The locals nx and ny hold element counts; the fields nx and ny become node counts, one
		// more each.
		nex = nx;
		ney = ny;
		this.nx = nex + 1;
		this.ny = ney + 1;
		ndof = 2 * this.nx * this.ny;

		this.nd = nd;
		this.ndv = ndv;

		ndes = nex * nd * ney * nd;
		ndesVis = ndes * ndv * ndv;
		

		rho = new float[ndes];
		rhoPhys = new float[ndes];
		rhoold = new float[ndes];
		df = new float[ndes];
		dg = new float[ndes];
		dfSmooth = new float[ndes];
		dgSmooth = new float[ndes];
		
		rhoVis = new float[ndesVis];
		rhoVisSmooth = new float[ndesVis];
		rhonew = new float[ndes];
		
		u = new float[ndof];
		F = new float[ndof];
		
		KK = new MatrixCCS(ndof, ndof);
		LDL = new SparseLDL(ndof);
		
		// SetKE reads the nd field as well as its argument, so this.nd must be set first.
		KE = new float[64 * this.nd * this.nd];
		SetKE(this.nd);

		H1 = new MatrixCCS(ndes, ndes);
		H2 = new MatrixCCS(ndesVis, ndesVis);
		Hs1 = new float[ndes];
		Hs2 = new float[ndesVis];
		
		// Needs rmin, rminVis and the grid sizes set above, and H1, H2, Hs1, Hs2 allocated.
		SetFilterMat();
		
		for(int e = 0; e < ndes; e++) { rho[e] = volfrac; rhoPhys[e] = volfrac;}
			
		// nex*ney*nd²*ndv², which equals ndesVis.
		colorArray = new float[nx * ny * this.nd * this.nd * this.ndv * this.ndv];
		UpdateSettings(new TopologyOptimizationData(forces, supports,volfrac, null, config));
		return currentError;
	}
	
	public override String GetName() {
		return "Sparse";
	}

	/// <summary>
	/// Runs until Destroy clears running. The outer loop resets the counters each time the inner
	/// loop stops on an error, so after UpdateSettings clears currentError the next pass starts at
	/// loop 1 and redoes the symbolic factorization.
	/// </summary>
	public override void OptimizeTopology() {
		if (destroyed) return;
		running = true;
		while(running) {
			float change = 1f;
			loop = 0;
			itercount = 0;


			      Debug.Log("currentError: " + currentError);

			while(running && currentError == null) {

				loop++;
				itercount++;
					// The copy lets the end of the iteration measure the largest density change.
					for(int k = 0; k < ndes; k++) {rhoold[k] = rho[k];}
				
					// FE-ANALYSIS
					SolveStateCHOL(loop);
					SetObjectivePlusSens();
					
				//   #############################################################################
				//     check for badly conditioned models
				
					float u_sum = 0f;
					// Compliance, sum of u² over compliance, or sum of u² above 1e15 marks a badly
					// constrained model and stops the run.
					for(int k = 0;k < ndof; k++) { u_sum += u[k]*u[k]; }

					anyError = null;
					if (f > 1e15 || u_sum/f > 1e15 || u_sum > 1e15) { 
						currentError = "Change load/support"; 
						anyError = "Change load/support";
						break;
					}

					// Compliance below 1e-10 means the load does almost no work on the structure,
					// which the message attributes to a load placed on a support.
					if (f < 1e-10) { 
						currentError = "Load cannot be on top of support"; 
						anyError = "Load cannot be on top of support";
						break;
						

					}
						
                  //   ############################################################################# 

						

					// SENSITIVITY FILTERING
					if(filter == FilterType.None) {

						// Filters rho·df with H1, then divides by Hs1 and by rho; OC keeps rho at
						// or above 0.01.
						for (int k=0; k<ndes; k++) { 
							df[k] = df[k]*rho[k]; 
						}

						H1.MatVecProd(df, dfSmooth);

						for (int k = 0; k < ndes; k++)  {

							df[k] =  dfSmooth[k] / Hs1[k] / rho[k];
						}
					}
					else {
						// Both sensitivities get the same weighted average; with Init's Sens
						// setting this branch runs. Weights are nonnegative, so df stays
						// nonpositive and OC's square root stays real.
						H1.MatVecProd(df, dfSmooth);
						H1.MatVecProd(dg, dgSmooth);

						 for (int k = 0; k < ndes; k++)  {

							
							df[k] =  dfSmooth[k] / Hs1[k];
							dg[k] =  dgSmooth[k] / Hs1[k];
						}
					}

					g = 0;					
					for(int k=0; k < ndes; k++) {
						g += rhoPhys[k];
					}
					
					// Example: 100 cells, volfrac 0.5 and density sum 55 give 55/50 − 1 = 0.1,
					// over budget by 10%.
					g = g/(volfrac * (float) ndes) - 1f;
				
					// Optimality criteria update
					OC();
					
					// DENSITY FILTERING
					if(filter == FilterType.None) {
						 for (int k = 0; k < ndes; k++){
							rhoPhys[k] = rho[k];
						 }
					}
					else {
						// rhoPhys becomes the H1 average of rho, the densities the next analysis
						// uses.
						H1.MatVecProd(rho, rhoPhys);
						for (int k = 0; k < ndes; k++) {
							rhoPhys[k] /= Hs1[k];
						}
					}
					
					g = 0;					
					for(int k=0; k < ndes; k++) {
						g += rhoPhys[k];
					}
					g = g/(volfrac * (float) ndes) - 1f;
					
                                        //visulazation on the finer grid
					
					Map2Mesh(rhoPhys, nex * nd, ney*nd, ndv, rhoVis);
					

					// 	# apply density filter
					H2.MatVecProd(rhoVis, rhoVisSmooth);
					 // Division by Hs2 makes each value a weighted average; with ndv=1 only the
					 // cell itself has nonzero weight, so values pass through unchanged.
					 for (int k = 0; k < ndesVis; k++) { 
						rhoVisSmooth[k] = rhoVisSmooth[k] / Hs2[k];
					 }
					
					
					// Heaviside Filter
					if (heaviProj == 1) {
						var eta = 6f; // % a parameter that controls the sharpness and differentiablity of the filter
						var percentage = 0.5f; // % the percentage of the design domain that we demand to be void or solid
						
						for (int i = 0; i < ndes * ndv * ndv; i++){
							// Maps 0 to 0, 0.5 to 0.5 and 1 to 1 while pushing values toward the
							// ends: 0.7 gives (tanh 3 + tanh 1.2)/(2 tanh 3) ≈ (0.995 +
							// 0.834)/1.990 ≈ 0.919.
							rhoVisSmooth[i] = (float)(Math.Tanh(eta * percentage) + Math.Tanh(eta * (rhoVisSmooth[i] - percentage))) / (float)(Math.Tanh(eta * percentage) + Math.Tanh(eta * (1 - percentage)));
						}
						

					}
					
				

					if (currentError == null) {
						// Transposes from y-fast display order (i*height + j) to x-fast (i +
						// j*width) and inverts, so solid shows as 0 and void as 1.
						for (int i = 0; i < nex * nd * ndv; i++) {
							for (int j = 0; j < ney * nd * ndv; j++) {
								float value = 1f - rhoVisSmooth[i * ney * nd * ndv + j];
								colorArray[i + j * nex * nd * ndv] = value;
							}
						}
						updated = true;
					}
					else {
						updated = true;
					}

						
				change = 0;
				
				// Largest absolute density change this iteration; below 0.001 the loop keeps
				// running but sleeps SLOWMOTION_WAIT_MS each time.
				for (int k = 0; k < ndes; k++) { 
					change = UnityEngine.Mathf.Max((float)Math.Abs(rhoold[k] - rho[k]), change);
				}
					
				runningSlowmotion = change < 0.001f;
				
				if(runningSlowmotion) {
					Thread.Sleep(SLOWMOTION_WAIT_MS);
				}

			    // Pausing waits here between iterations, polling every 100 ms; Destroy also ends
			    // the wait because it clears running.
			    while (Paused && running) {
			    	Thread.Sleep(100); // Wait 100 milliseconds while paused
			    }
				
				
			}
		}
	}

	/// <summary>
	/// For each support and load, sets to 1 a square of nd*ndv by nd*ndv display cells whose corner
	/// is the node position scaled to display cells, in the y-fast layout with ney*nd*ndv cells per
	/// column.
	/// </summary>
	private void SetSupportLoadUnity() {
		for(int k = 0; k < supports.Length; k++) {
			var nodeX = supports[k].positionX;
			var nodeY = supports[k].positionY;
			for(int j = 0; j < ndv * nd; j++) {
				for( var i = 0; i < ndv * nd; i++) {
					rhoVis[nodeY * ndv * nd + j + (nodeX * ndv * nd + i) * ney * ndv * nd] = 1;
				}
			}
		}
		for(int k = 0; k < forces.Length; k++) {
			var nodeX = forces[k].positionX;
			var nodeY = forces[k].positionY;
			for(int j = 0; j < ndv * nd; j++) {
				for( var i = 0; i < ndv * nd; i++) {
					rhoVis[nodeY * ndv * nd + j + (nodeX * ndv * nd + i) * ney * ndv * nd] = 1;
				}
			}
		}
	}

	// MAPS! THIS DOES the mapping of the control point grid to the visualization mesh grid
	void Map2Mesh(float[] x, int nx1, int ny1, int nd, float[] xP) {
	
		// x is an nx1 by ny1 y-fast grid; each value is copied into an nd by nd block of xP, whose
		// columns hold ny1*nd values. With nd=2, ny1=3, x[1] fills xP[2], xP[3], xP[8], xP[9].
		for(int j = 0; j < ny1; j++) {
			for (int i = 0; i < nx1; i++) {
				for (int k = 0; k < nd; k++) {
					for (int l = 0; l < nd; l++) {
						xP[j*nd+k+(i*nd+l)*ny1*nd] = x[j+i*ny1];
						
					}
				}
			}
		}

	}

	/// <summary>
	/// Needs u from the SolveStateCHOL call just before. Every design cell of an element shares the
	/// element's 8 nodal displacements but uses its own KE block.
	/// </summary>
	void SetObjectivePlusSens() {
		objUpdated = false;
		f_old = f;
	    f = 0f;
	    for (int ely = 0; ely < ney; ely++) {
	    	for (int elx = 0; elx < nex ; elx ++) {
		
					// n1 is the element's node in column elx, n2 the one in column elx+1; edof
					// lists the x,y freedoms of n1, n2, n2+1, n1+1.
					int n1 = ny * elx + ely ;
					int n2 = ny * (elx+1) + ely ;
					int[] edof = new int[] { 2*n1, 2*n1+1, 2*n2, 2*n2 + 1 ,2*n2 + 2 ,2*n2 + 3, 2*n1 + 2, 2*n1+3 };
					
					float Ee; // elemental modulus
					float dc;

					// ctr = k*nd + l selects the KE block for the cell at y offset k and x offset
					// l, the order SetKE writes.
					int ctr = 0;


					for (int k = 0; k < nd; k++) {
						for (int l = 0; l < nd; l++) {
						Ee = Emin + (float)Math.Pow(rhoPhys[(ely*nd+k)+(elx*nd+l)*ney*nd], penal)*(Emax-Emin);
						// dc is the derivative of Ee with respect to the density.
						dc = -penal*(float)Math.Pow(rhoPhys[(ely*nd+k)+(elx*nd+l)*ney*nd], penal-1f)*(Emax-Emin);
						
						float Ue = 0;
						
						for (int i = 0; i < 8; ++i) {
								for (int j = 0; j < 8; ++j) {
									Ue = Ue + u[edof[i]]*KE[ (i + ctr*8)*8 + j ]*u[edof[j]];	
								}							
						}
						
						// Clamping keeps f from decreasing and df = dc·Ue from turning positive,
						// which OC's square root needs.
						if(Ue < 0) {Ue = 0;} 
						
						f += Ee*Ue;
						df[(ely*nd+k)+(elx*nd+l)*ney*nd] = dc * Ue;
						// Same for every cell, matching g's normalization by volfrac·ndes.
						dg[(ely*nd+k)+(elx*nd+l)*ney*nd] = 1f/(volfrac*ndes);			
						
						ctr++;
						}
					}				
						
			}
	    }
		objUpdated = true;
	}
	


	

	

	/// <summary>
	/// Builds both filter matrices and their row sums once; afterwards H1 and H2 are only
	/// multiplied.
	/// </summary>
	void SetFilterMat() {
		var nelx1 = nex * nd;
		var nely1 = ney * nd;
			for (int i = 0; i < nelx1; i++) {
				for (int j = 0; j < nely1; j++) {
					var row = i*nely1+j;
					// The window reaches ceil(rmin)+1 below and ceil(rmin)−1 above, but any
					// neighbour at distance ≥ rmin gets weight 0. With rmin=2.6: distance 0 weighs
					// 2.6, 1 weighs 1.6, 2 weighs 0.6, one diagonal step ≈1.19.
					for (int k = UnityEngine.Mathf.Max(i-(int)Math.Ceiling(rmin)-1, 0); k < UnityEngine.Mathf.Min(i+ (int)Math.Ceiling(rmin), nelx1); k++) {
						for (int l = UnityEngine.Mathf.Max(j-(int)Math.Ceiling(rmin)-1, 0); l < UnityEngine.Mathf.Min(j+ (int)Math.Ceiling(rmin), nely1); l++) {
						var col = k * nely1 + l;
						var val = UnityEngine.Mathf.Max(0, rmin - UnityEngine.Mathf.Sqrt((i-k) * (i-k) + (j-l) * (j-l)));
							
						
						H1.AddValue(row, col, val);
						}
					}
				}
			}
			
			H1.Assemble();
			
			var temp = new float[ndes];
			for (int k = 0; k < ndes; k++) { temp[k] = 1f; }
			// Row sums of H1, used to normalize every H1 product.
			H1.MatVecProd(temp, Hs1);	
				
			//% MATRIX-BASED visualization filter 1
			var nelx1vis = nex * nd * ndv;
			var nely1vis = ney * nd * ndv;

			for (int i = 0; i < nelx1vis; i++) {
				for (int j = 0; j < nely1vis; j++) {
					var row = i * nely1vis + j;
					// Symmetric window of floor(rminVis) cells each side; with ndv=2 the center
					// weighs 2, side neighbours 1, diagonals ≈0.59.
					for (int k = UnityEngine.Mathf.Max(i-(int)Math.Floor(rminVis), 0); k < UnityEngine.Mathf.Min(i + (int)Math.Floor(rminVis)+1, nelx1vis); k++) {
						for (int l = UnityEngine.Mathf.Max(j - (int)UnityEngine.Mathf.Floor(rminVis), 0); l < UnityEngine.Mathf.Min(j + (int)Math.Floor(rminVis) + 1, nely1vis); l++) {
								var col = k * nely1vis + l;
							
							
							var val = UnityEngine.Mathf.Max(0, rminVis - UnityEngine.Mathf.Sqrt((i-k)*(i-k)+(j-l)*(j-l))) ;
							
							H2.AddValue(row, col, val);
						}
					}
				}
			}
			
			H2.Assemble();
			
			var temp1 = new float[ndesVis];
			for (int k = 0; k < ndesVis; k++) { temp1[k] = 1f; }
			H2.MatVecProd(temp1, Hs2);
	}
		
	/// <summary>
	/// Bisects the multiplier lmid between 0 and 10000 until (upper−lower)/(upper+lower) ≤ 0.001,
	/// using the filtered df and dg and the current g.
	/// </summary>
	void OC() {
		var l1 = 0.01f;
		var l2 = 1f;
		var move = 0.2f;
		
		float lmid = 0;
		float lower = 0;
		float upper = 10000;
		 
		while ((upper-lower)/(lower+upper) > 1e-3) {
			lmid = 0.5f*(upper+lower);
			
			var lmidi = 1f/lmid;
			
			float gt = 0;
			
			for (int i = 0; i < ndes; i++) {
					// Each density moves at most 0.2 and stays in [0.01, 1]. Example: rho=0.5 and
					// −df/(lmid·dg)=1.44 give 0.6; a ratio of 4 would give 1.0, capped at 0.7.
					rhonew[i] = UnityEngine.Mathf.Max(l1,UnityEngine.Mathf.Max(rho[i] - move,UnityEngine.Mathf.Min(l2,UnityEngine.Mathf.Min(rho[i] + move,rho[i]*UnityEngine.Mathf.Sqrt(-df[i] * lmidi/dg[i])))));
					gt = gt + dg[i]*(rhonew[i] - rho[i]);
					
				 
			}
			
		 // Linear prediction of the volume violation after the step; positive means too much
		 // material, so the multiplier is raised.
		 gt = g + gt;
		 if (gt > 0) {
			lower = lmid;
		 }
		 else {
			 upper = lmid;
		 }
		}
		
		for (int i = 0; i < ndes; i++) {	
			rho[i]=rhonew[i];
		}
	}

	/// <summary>
	/// Builds the load vector, assembles KK from rhoPhys, fixes supported freedoms by a penalty and
	/// solves KK·u = F with the sparse LDLᵀ factorization.
	/// </summary>
	void SolveStateCHOL(int loop) {
		for (var k = 0; k < ndof; k++) {
			u[k] = 0f;
			F[k] = 0f;
		}
	   
	    // Apply load
	    for(int k = 0; k < forces.Length; k++) {
	     	// Loads at one node add up; node (x, y) is x*ny + y, so with ny=4 a load at (2,1)
	     	// writes F[18] and F[19].
	     	var row1 = 2 * (forces[k].positionX * ny + forces[k].positionY);
		    var row2 = 2 * (forces[k].positionX * ny + forces[k].positionY) + 1;
		    

		    F[row1] += forces[k].directionX;
		    F[row2] += forces[k].directionY;
	    }
	
	    
	  	var fixedDofs = new int[supports.Length];
	  	for (int k = 0; k < supports.Length; k++) {
		    // A support's directionX, cast to int, picks the fixed component: 0 for x, 1 for y.
		    var s = 2 * (supports[k].positionX * ny + supports[k].positionY) + (int)supports[k].directionX;
		    fixedDofs[k] = s;   
	  	}

		Assemble();
	    // Adding 1e8 to a fixed freedom's diagonal drives its displacement close to zero without
	    // removing rows.
	    var penalty = (float) 1e8;
	    
	    for (int k = 0; k < fixedDofs.Length; k++) {
	   		KK.AddValue(fixedDofs[k], fixedDofs[k], penalty);
	   	}

		// Later iterations reuse this analysis and refactor numerically, so KK's nonzero pattern
		// must stay the same between them.
		if (loop == 1) {
			LDL.Symbolic(KK);
		}
		LDL.Factorize(KK);
		LDL.Solve(F);
		// The solution is read back from F.
		for(int k = 0; k < ndof; k++) {u[k] = F[k];}
	}

	/// <summary>
	/// Rebuilds KK from zero: each design cell adds its KE block times its modulus into the
	/// element's 8 freedoms, and neighbouring elements sum into shared nodes.
	/// </summary>
	void Assemble() {
		KK.SetZero();

		for (int elx = 0; elx < nex; elx++) {
			for (int ely = 0; ely < ney; ely++ ) {
				
		//		element level stiffness matrix and assemble
					int n1 = ny * elx + ely ;
					int n2 = ny * (elx+1) + ely ;

					//Shifted and mirrored like the octave code: n2-1 =>n2   n2 => n2+1
					int[] edof = new int[] { 2*n1, 2*n1+1, 2*n2, 2*n2 + 1 ,2*n2 + 2 ,2*n2 + 3, 2*n1 + 2, 2*n1+3 };
					
					float Ee; // elemental modulus
					float K;

					var ctr = 0;
					for (int k = 0; k < nd; k++) {
						for (int l = 0; l < nd; l++) {
				
						Ee = Emin + (float)Math.Pow(rhoPhys[ely*nd + k + (elx*nd+l)*ney * nd], penal)*(Emax-Emin);
							
							for (int i = 0; i < 8; i++) {
								for (int j = 0; j < 8; j++) {
									K = Ee*KE[ (i + ctr*8)*8 + j];
									KK.AddValue(edof[i], edof[j], K);
								}							
							}	
							ctr++;
						}
					}				
			}
		}
		KK.Assemble();
	}

	 /// <summary>
	 /// Clearing running ends both loops and the pause wait at their next check; destroyed makes
	 /// any later OptimizeTopology return immediately.
	 /// </summary>
	 public override void Destroy() {
		
		running = false;
		destroyed = true;
	}
	
	/// <summary>
	/// Swaps in new loads, supports and volume fraction and clears currentError, so a halted
	/// optimization resumes from the current densities.
	/// </summary>
	public override void UpdateSettings(
		TopologyOptimizationData dataUpdate
	)  {
		TopologyOptimizationComponentData[] forces = dataUpdate.loads;
		TopologyOptimizationComponentData[] supports = dataUpdate.supports;
		float volfrac = dataUpdate.volfrac;
		PassiveElements blocks = dataUpdate.blocks;
		this.volfrac = volfrac;
		this.forces = forces;
		this.supports = supports;
		this.currentError = null;
	}


	/// <summary>
	/// For nnd=1 uses SetKE(); otherwise splits the reference square [−1,1]² into nnd×nnd
	/// sub-squares of side 2/nnd and evaluates closed-form entries at each sub-square's center.
	/// </summary>
	void SetKE(int nnd) {
		var E = 1.0f;
		float nu = 0.3f;
		var fac = E / (1 - nu * nu);
		
				
		if (nnd == 1) {
			SetKE();
			return;
		}
		
		float dx = 2f / (float) nnd;
		float dy = 2f / (float) nnd;

		// Centers start half a step in: with nnd=2, x and y take −0.5 and 0.5.
		float x0 = -1f + dx / 2;
		float y0 = -1f + dy / 2;

		float[,] ke = new float[8,8];
		
		int ctr = 0;
		float xtemp, ytemp;
			
		// j steps y and i steps x, so block ctr = j*nnd + i matches the k*nd + l order in Assemble
		// and SetObjectivePlusSens.
		for (int j = 0; j < nnd; j++) {
			for (int i = 0; i < nnd; i++) {
				xtemp = x0 + i * dx;
				ytemp = y0 + j * dy;

				var c3_32 = 3f / 32f * fac;
				var fy = fac * ytemp;
				var fy8 = fy / 8f;
				var yy = ytemp * ytemp;
				var fyy = fac * yy;
				var fyy16 = fyy / 16f;
				var fx = fac * xtemp;
				var fx16 = fx / 16f;
				var xx = xtemp * xtemp;
				var fxx = fac * xx;
				var fxx32 = fxx / 32f;
				var fnu = fac * nu;
				var fnu32 = fnu / 32f;
				var fnux = fnu * xtemp;
				var fnux16 = fnux / 16f;
				var fnuxx32 = fnu * xx / 32f;
				var fnuy = fnu * ytemp;
				var fnuxy = fnu * xtemp * ytemp;
				var fxy = fx * ytemp;
				var s1 = fnu - fnux - fnuy + fnuxy + fac - fx - fy + fxy;
				var f32 = fac / 32f;
				var k02 = -f32 + fy8 - fyy16 - fnu32 - fxx32 + fnuxx32;
				var fnu3_32 = 3f / 32f * fnu;
				var fnux32 = fnux / 32f;
				var fnuy3_32 = 3f / 32f * fnuy;
				var fnuxy32 = fnuxy / 32f;
				var fx32 = fx / 32f;
				var fy32 = fy / 32f;
				var fxy32 = fxy / 32f;
				var k03 = fnu3_32 + fnux32 - fnuy3_32 - fnuxy32 - f32 + fx32 + fy32 - fxy32;
				var k04 = -c3_32 + fyy16 + fnu32 + fxx32 - fnuxx32;
				var fnux3_32 = 3f / 32f * fnux;
				var k05 = -fnu32 - fnux3_32 + fnuy3_32 + fnuxy32 - f32 - fy32 + fx32 + fxy32;
				var k06 = f32 - fyy16 + fx16 + fnu32 - fnux16 - fxx32 + fnuxx32;
				var fnuy32 = fnuy / 32f;
				var k07 = -fnu3_32 + fnux3_32 + fnuy32 - fnuxy32 + f32 - fx32 + fy32 - fxy32;
				var fx8 = fx / 8f;
				var fxx16 = fxx / 16f;
				var fy16 = fy / 16f;
				var fyy32 = fyy / 32f;
				var fnuy16 = fnuy / 16f;
				var fnuyy32 = fnu * yy / 32f;
				var k12 = -fnu3_32 + fnux32 + fnuy3_32 - fnuxy32 + f32 + fx32 - fy32 - fxy32;
				var k13 = f32 - fxx16 + fy16 + fnu32 - fnuy16 - fyy32 + fnuyy32;
				var k14 = -fnu32 + fnux3_32 - fnuy3_32 + fnuxy32 - f32 + fy32 - fx32 + fxy32;
				var k15 = -c3_32 + fxx16 + fnu32 + fyy32 - fnuyy32;
				var k16 = fnu3_32 + fnuy32 - fnux3_32 - fnuxy32 - f32 + fx32 + fy32 - fxy32;
				var k17 = -f32 + fx8 - fxx16 - fnu32 - fyy32 + fnuyy32;
				var s2 = -fnu - fnux + fnuy + fnuxy - fac + fy - fx + fxy;
				var k24 = f32 - fyy16 - fx16 + fnu32 + fnux16 - fxx32 + fnuxx32;
				var k25 = fnu3_32 + fnux3_32 - fnuy32 - fnuxy32 - f32 - fy32 - fx32 - fxy32;
				var k27 = fnu32 - fnux3_32 - fnuy3_32 + fnuxy32 + f32 + fy32 + fx32 + fxy32;
				var k34 = -fnu3_32 - fnuy32 - fnux3_32 - fnuxy32 + f32 + fx32 - fy32 - fxy32;
				var k35 = -f32 - fx8 - fxx16 - fnu32 - fyy32 + fnuyy32;
				var k36 = fnu32 + fnuy3_32 + fnux3_32 + fnuxy32 + f32 - fx32 - fy32 + fxy32;
				var s3 = fnu + fnuy + fnux + fnuxy + fac + fy + fx + fxy;
				var k46 = -f32 - fy8 - fyy16 - fnu32 - fxx32 + fnuxx32;
				var k47 = fnu3_32 + fnuy3_32 - fnux32 - fnuxy32 - f32 - fy32 - fx32 - fxy32;
				var k56 = -fnu3_32 - fnuy3_32 - fnux32 - fnuxy32 + f32 - fx32 + fy32 - fxy32;
				var k57 = f32 - fxx16 - fy16 + fnu32 + fnuy16 - fyy32 + fnuyy32;
				var s4 = -fnu + fnux - fnuy + fnuxy - fac - fy + fx + fxy;

				// Filled symmetrically: each shared term is written to both (r, c) and (c, r).
				ke[0, 0] = c3_32 - fy8 + fyy16 - fx16 + fxx32 - fnu32 + fnux16 - fnuxx32;
				ke[0, 1] = s1 / 32f;
				ke[0, 2] = k02;
				ke[0, 3] = k03;
				ke[0, 4] = k04;
				ke[0, 5] = k05;
				ke[0, 6] = k06;
				ke[0, 7] = k07;
				ke[1, 0] = s1 / 32f;
				ke[1, 1] = c3_32 - fx8 + fxx16 - fy16 + fyy32 - fnu32 + fnuy16 - fnuyy32;
				ke[1, 2] = k12;
				ke[1, 3] = k13;
				ke[1, 4] = k14;
				ke[1, 5] = k15;
				ke[1, 6] = k16;
				ke[1, 7] = k17;
				ke[2, 0] = k02;
				ke[2, 1] = k12;
				ke[2, 2] = c3_32 - fy8 + fyy16 + fx16 + fxx32 - fnu32 - fnux16 - fnuxx32;
				ke[2, 3] = s2 / 32f;
				ke[2, 4] = k24;
				ke[2, 5] = k25;
				ke[2, 6] = k04;
				ke[2, 7] = k27;
				ke[3, 0] = k03;
				ke[3, 1] = k13;
				ke[3, 2] = s2 / 32f;
				ke[3, 3] = c3_32 + fx8 + fxx16 - fy16 + fyy32 - fnu32 + fnuy16 - fnuyy32;
				ke[3, 4] = k34;
				ke[3, 5] = k35;
				ke[3, 6] = k36;
				ke[3, 7] = k15;
				ke[4, 0] = k04;
				ke[4, 1] = k14;
				ke[4, 2] = k24;
				ke[4, 3] = k34;
				ke[4, 4] = c3_32 + fy8 + fyy16 + fx16 + fxx32 - fnu32 - fnux16 - fnuxx32;
				ke[4, 5] = s3 / 32f;
				ke[4, 6] = k46;
				ke[4, 7] = k47;
				ke[5, 0] = k05;
				ke[5, 1] = k15;
				ke[5, 2] = k25;
				ke[5, 3] = k35;
				ke[5, 4] = s3 / 32f;
				ke[5, 5] = c3_32 + fx8 + fxx16 + fy16 + fyy32 - fnu32 - fnuy16 - fnuyy32;
				ke[5, 6] = k56;
				ke[5, 7] = k57;
				ke[6, 0] = k06;
				ke[6, 1] = k16;
				ke[6, 2] = k04;
				ke[6, 3] = k36;
				ke[6, 4] = k46;
				ke[6, 5] = k56;
				ke[6, 6] = c3_32 + fy8 + fyy16 - fx16 + fxx32 - fnu32 + fnux16 - fnuxx32;
				ke[6, 7] = s4 / 32f;
				ke[7, 0] = k07;
				ke[7, 1] = k17;
				ke[7, 2] = k27;
				ke[7, 3] = k15;
				ke[7, 4] = k47;
				ke[7, 5] = k57;
				ke[7, 6] = s4 / 32f;
				ke[7, 7] = c3_32 - fx8 + fxx16 + fy16 + fyy32 - fnu32 - fnuy16 - fnuyy32;

				for (int k = 0; k < 8; k++) {
					for(int l = 0; l < 8; l++) {
						// 4/nd² is dx·dy, the sub-square's area; nd equals nnd because Init sets
						// the field before the call.
						KE[(k + ctr * 8) * 8 + l] = ke[k,l] * 4 * 1 / nd * 1/ nd;
					}
				}

				ctr = ctr + 1;
			}
		}
	}

		
		
	/// <summary>
	/// Fills the single block row-major from table t scaled by E/(1−nu²); row r mirrors column r,
	/// so the block is symmetric.
	/// </summary>
	void SetKE() {
		float nu = 0.3f;
		var E = 1.0f;
		
		float[] t = new float[] {0.0f, 0.5f-nu/6.0f,
							0.125f+nu/8.0f, -0.25f-nu/12.0f,
							-0.125f+3.0f*nu/8.0f, -0.25f+nu/12.0f,
							-0.125f-nu/8.0f, nu/6.0f,
							0.125f-3.0f*nu/8.0f };
		var fac = E / (1-nu*nu);
		KE[0] = fac * t[1];
				KE[1] = fac * t[2];
				KE[2] = fac * t[3];
				KE[3] = fac * t[4];
				KE[4] = fac * t[5];
				KE[5] = fac * t[6];
				KE[6] = fac * t[7] ;
				KE[7] = fac * t[8];
				KE[8] = fac * t[2];
				KE[9] = fac * t[1];
				KE[10] = fac * t[8];
				KE[11] = fac * t[7];
				KE[12] = fac * t[6];
				KE[13] = fac * t[5];
				KE[14] = fac * t[4];
				KE[15] = fac * t[3];
				KE[16] = fac * t[3];
				KE[17] = fac * t[8];
				KE[18] = fac * t[1];
				KE[19] = fac * t[6];
				KE[20] = fac * t[7];
				KE[21] = fac * t[4];
				KE[22] = fac * t[5];
				KE[23] = fac * t[2];
				KE[24] = fac * t[4] ;
				KE[25] = fac * t[7];
				KE[26] = fac * t[6];
				KE[27] = fac * t[1];
				KE[28] = fac * t[8];
				KE[29] = fac * t[3];
				KE[30] = fac * t[2];
				KE[31] = fac * t[5];
				KE[32] = fac * t[5];
				KE[33] = fac * t[6];
				KE[34] = fac * t[7];
				KE[35] = fac * t[8];
				KE[36] = fac * t[1];
				KE[37] = fac * t[2];
				KE[38] = fac * t[3];
				KE[39] = fac * t[4];
				KE[40] = fac * t[6];
				KE[41] = fac * t[5];
				KE[42] = fac * t[4];
				KE[43] = fac * t[3];
				KE[44] = fac * t[2];
				KE[45] = fac * t[1];
				KE[46] = fac * t[8];
				KE[47] = fac * t[7];
				KE[48] = fac * t[7];
				KE[49] = fac * t[4];
				KE[50] = fac * t[5];
				KE[51] = fac * t[2];
				KE[52] = fac * t[3];
				KE[53] = fac * t[8];
				KE[54] = fac * t[1];
				KE[55] = fac * t[6];
				KE[56] = fac * t[8];
				KE[57] = fac * t[3];
				KE[58] = fac * t[2];
				KE[59] = fac * t[5];
				KE[60] = fac * t[4];
				KE[61]= fac * t[7];
				KE[62] = fac * t[6];
				KE[63] = fac * t[1];
	}
}
