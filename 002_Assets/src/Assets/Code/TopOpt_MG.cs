/*
 * Runs a two-dimensional density-based topology optimisation on a worker thread and turns the
 * densities into a greyscale array for display. Init sizes every array for a two-level mesh
 * hierarchy and builds the filter and grid-transfer matrices once, so it must run before
 * OptimizeTopology. In each iteration the loop restricts densities to the coarse level and
 * assembles stiffness. It then solves for displacements with conjugate gradients preconditioned by
 * a multigrid V-cycle whose coarsest level is factorised with sparse LDL. Next it computes
 * compliance and sensitivities, filters them and updates densities by an optimality-criteria
 * bisection. Densities, displacements and the colour array are fields shared by these steps, and
 * UpdateSettings swaps the loads, supports and volume fraction that the next solve reads.
 */
using UnityEngine;
using System;
using System.Threading;

public class TopOpt_MG : TopologyOptimization {
	//Texture Data
	private float[] colorArray;

	//Threaded calculation variables
	private volatile bool running = false;
	/// <summary>
	/// Set by Destroy so that a later OptimizeTopology call returns at once instead of starting a
	/// new run.
	/// </summary>
	private volatile bool destroyed = false;
	private bool updated = false;
	/// <summary>
	/// True once the largest density change drops below 0.001, which makes each further iteration
	/// sleep SLOWMOTION_WAIT_MS.
	/// </summary>
	private bool runningSlowmotion = false;
	
	//Number of elements in the design variable mesh in the X direction
	private int nx;
	//Number of elements in the design variable mesh in the Y direction
	private int ny;
	//Number of elements
	private int ne;
	//Design variables per element
	private int nd;
	//Number of nodes
	private int nn;
	//Visualisation refinement per design variable
	private int ndv;
	//Number of design variables of the visualisation
	private int ndesVis;
	//Number of MG levels
	private int nlevels;	
	//Elements in the X direction per MG level
	private int[] nex; 
	//Elements in the Y direction per MG level
	private int[] ney; 
	//Degrees of freedom per MG level
	private int[] ndof; 
	//Number of design variables per MG level	
	private int[] ndes; 	

	//Conjugate gradient Jacobi iterations
	private int cg_njac;
	//Conjugate gradient maximum iterations
	private int cg_imax;
	//Conjugate gradient residual tolerance
	private float cg_rtol;
	
	/// <summary>
	/// Value 1 switches on the tanh projection of the smoothed visualisation densities.
	/// </summary>
	private int heaviProj;
	/// <summary>
	/// Target mean density, used by the OC bisection to scale the volume constraint.
	/// </summary>
	private float volfrac;
	/// <summary>
	/// Sensitivity filter radius measured in design cells; Init multiplies the base 1.3 by the
	/// refinement.
	/// </summary>
	private float rmin;
	/// <summary>
	/// Exponent applied to densities in stiffness assembly and in the sensitivity derivative.
	/// </summary>
	private float penal;
	private float rminVis;
	/// <summary>
	/// Objective: sum over design cells of rho^penal * u_e^T KE u_e; values above 1e8 are treated
	/// as a singular system.
	/// </summary>
	private float f;
	/// <summary>
	/// Volume constraint from OC: summed new densities divided by volfrac*ndes[0], minus 1, so
	/// positive means too much material.
	/// </summary>
	private float g;

	//Density variables per MG level
	private MVector[] rho;
	//Old density variables per MG level
	private float[] rhoold;
	//Density variables of the visualisation
	private float[] rhoVis;
	//Smoothed design variables of the visualisation
	private float[] rhoVisSmooth;
	//Displacements
	private float[] u;
	//Forces
	private float[] F;
	//Finite element stiffness matrix element
	private float[] KE;
	//Gradient
	private float[] df;
	//Smoothed gradient
	private float[] dfSmooth;

	//Stiffness matrix per MG level
	private MatrixCCS[] KK;
	//Direct colver factorisation
	private SparseLDL LDL;
	//Restriction matrix per MG level for densities
	private MatrixCCS[] Rx;
	//Prolongation matrix per MG level for displacements
	private MatrixCCS[] Pu;
	//Restriction matrix per MG level for displacements
	private MatrixCCS[] Ru;
	//Penalisation addition to stiffness per MG level
	private MatrixCCS[] Ruf;
	//Penalisation forces due to prescibed displacements per MG level
	private MVector[] penalVec;

	//Local averaging matric
	private MatrixCCS H1;
	//Local averaging denominator
	private float[] Hs1;
	//Local averaging matric visualisation
	private MatrixCCS H2;
	//Local averaging denominator visualisation
	private float[] Hs2;

	/// <summary>
	/// Stays null while the run is healthy; once set, the inner optimisation loop stops iterating.
	/// </summary>
	private string currentError;
	
	/// <summary>
	/// Start empty so the load and support loops in SolveStateMG do nothing until UpdateSettings
	/// supplies arrays.
	/// </summary>
	private TopologyOptimizationComponentData[] forces = new TopologyOptimizationComponentData[0];
	private TopologyOptimizationComponentData[] supports = new TopologyOptimizationComponentData[0];
	
	/// <summary>
	/// Only stores the callbacks; no arrays exist until Init is called.
	/// </summary>
	public TopOpt_MG(TopologyOptimization.NotifyUpdate notifyUpdate, 
                     TopologyOptimization.GetUpdatedTopologyData getUpdatedTopologyData, 
                     TopologyOptimization.Log log, 
                     TopologyOptimization.Log logError) {
		this.notifyUpdate = notifyUpdate;
		this.getUpdatedTopologyData = getUpdatedTopologyData;
		this.log = log;
		this.logError = logError;
	}
	
	/// <summary>
	/// Builds the level hierarchy, fixed solver settings and all operators, then applies the loads
	/// and supports. It returns currentError, which nothing in Init sets.
	/// </summary>
	public string Init(TopologyOptimizationConfig config, TopologyOptimizationComponentData[] forces, 
                       TopologyOptimizationComponentData[] supports, float volfrac,int numberOfLoadCases, PassiveElements blocks) {
		//find number of eleements in the design mesh
		int Nelx =config.TextureWidth; 
		int Nely = config.TextureHeight;
		//set design re-finement
		int nde = config.Ndopt;
		int ndez = config.Ndvis;
		
		this.volfrac = volfrac;
		
		// Level 0 is the fine mesh and level 1 the coarse one, which the V-cycle solves directly
		// with LDL.
		nlevels=2;
		cg_njac=4;
		cg_rtol=.0001f;
		cg_imax=15;
		
		nex=new int[nlevels];
		ney=new int[nlevels];
		ndof=new int[nlevels];
		ndes=new int[nlevels];
		
		nex[0]=Nelx;
		ney[0]=Nely;
		
		// Scaling by nde keeps the filter radius constant in physical size; for nde=2 it becomes
		// 2.6 design cells.
		rmin = 1.3f;//1.3
		
		//Added to make design dependent on the refinement
		rmin=rmin*nde;
		rminVis = ndez;  
		
		penal = 3;
		heaviProj=1;
		
		// Nodes exceed elements by one per direction, with two dofs per node at 2*(x*ny+y) and +1.
		// Example: 4x4 elements give 25 nodes and 50 dofs.
		nx=nex[0]+1;
		ny=ney[0]+1;
		ne=nex[0]*ney[0];
		nn=nx*ny;
		ndof[0]=2*nn;
		nd=nde;
		ndv=ndez;
		
		// Each element holds nd x nd design cells and each design cell ndez x ndez display cells.
		// Example: 4x4 elements, nd=2, ndez=2 give 64 design and 256 display values.
		ndes[0]=nex[0]*nd*ney[0]*nd;
		ndesVis=ndes[0]*ndez*ndez;
		
		// Each coarser level halves the element counts by integer division and quarters the design
		// count. Example: 4x4 becomes 2x2 with 18 dofs and 16 design values.
		for(int level=1;level<nlevels;level++){
			nex[level]=nex[level-1]/2;
			ney[level]=ney[level-1]/2;
			
			ndof[level]=2*(nex[level]+1)*(ney[level]+1);
			ndes[level]=ndes[level-1]/4;
		}
		
		rho=new MVector[nlevels];
		for(int level=0;level<nlevels;level++){
			rho[level]=new MVector(ndes[level]);
		}
		
		//Arrays only on the finest level
		rhoold=new float[ndes[0]];
		df=new float[ndes[0]];
		dfSmooth=new float[ndes[0]];
		
		rhoVis=new float[ndesVis];
		rhoVisSmooth=new float[ndesVis];
		
		u=new float[ndof[0]];
		F=new float[ndof[0]];
		
		for(int i=0;i<ndof[0];i++){
			u[i]=0f;
		}
		
		KK=new MatrixCCS[nlevels];
		for(int level=0;level<nlevels;level++){
			KK[level]=new MatrixCCS(ndof[level],ndof[level]);
		}
		// Sized for the coarsest level, the only one that is factorised directly.
		LDL=new SparseLDL(ndof[nlevels-1]);
		
		// Holds nd*nd stacked 8x8 blocks, one per design cell inside an element.
		KE=new float[64*nd*nd];
		SetKE(nd);
		
		H1=new MatrixCCS(ndes[0],ndes[0]);
		H2=new MatrixCCS(ndesVis,ndesVis);
		
		Hs1=new float[ndes[0]];
		Hs2=new float[ndesVis];
		SetFilterMat();
		
		// Every design cell starts at the target volume fraction, so the first OC step begins from
		// a feasible uniform layout.
		rho[0].Set(volfrac);
		
		Rx=new MatrixCCS[nlevels-1];
		Pu=new MatrixCCS[nlevels-1];
		Ru=new MatrixCCS[nlevels-1];
		Ruf=new MatrixCCS[nlevels-1];
		
		for(int k=0;k<nlevels-1;k++){
			Rx[k]=new MatrixCCS(ndes[k+1],ndes[k]);
			Pu[k]=new MatrixCCS(ndof[k],ndof[k+1]);
			Ru[k]=new MatrixCCS(ndof[k+1],ndof[k]);
			Ruf[k]=new MatrixCCS(ndof[k],ndof[k+1]);
		}
		SetStateMGOperators();
		penalVec=new MVector[nlevels];
		
		for(int level=0;level<nlevels;level++){
			penalVec[level]=new MVector(ndof[level]);
		}
		
		colorArray=new float[ndesVis];
		
		// Stores forces, supports and volfrac; the blocks slot is passed as null.
		UpdateSettings(new TopologyOptimizationData(forces,supports,volfrac,null,config));
		
		return currentError;
	}
	
	public override string GetName(){ return "MG"; }
	
	/// <summary>
	/// Blocks the calling thread. The inner loop runs until the largest density change is at most
	/// 0.01, an error is set or Destroy clears running. After convergence the outer loop restarts
	/// it with loop back at 1, so the coarse symbolic factorisation is redone and the loads,
	/// supports and volfrac last stored by UpdateSettings are used.
	/// </summary>
	public override void OptimizeTopology() {
		if(destroyed){ return; }
		Console.WriteLine("Thread started - MG");
		running = true;
		while(running) {
			float change=1;
			int loop=0;
			while(running && change>.01f && currentError==null){
				loop=loop+1;
				
				for(int i=0;i<ndes[0];i++){
					rhoold[i]=rho[0].GetVal(i); 
				}
				
				// Displacements are zeroed each iteration, so the PCG solve starts from a zero
				// initial guess.
				for(int i=0;i<ndof[0];i++){
					u[i]=0;
				}
				
				// FE-ANALYSIS
				SolveStateMG(loop);
				SetObjectivePlusSens();


				// A near-singular stiffness from too few supports shows up as huge compliance;
				// break skips the update, and the set error keeps the inner loop from running
				// again.
				if(f > 1e8f) {
					currentError = "System singular: change supports";
					break;
				}

				
				// FILTERING/SMOOTHING OF SENSITIVITIES
				for (int el = 0; el < ndes[0]; el++) {
					// Density-weighted sensitivity filter: df_i = sum_j H_ij rho_j df_j / (Hs1_i
					// rho_i). Dividing by rho is finite because OC keeps densities at or above
					// 0.01.
					df[el] = df[el] * rho[0].GetVal(el);
				}
				H1.MatVecProd(df, dfSmooth);					

				for (int el = 0; el < ndes[0]; el++) {
					df[el] = dfSmooth[el] / Hs1[el] / rho[0].GetVal(el);
				}
				
				// Optimality criteria
				OC();
				// Copies each design value into an ndv x ndv block of display cells before
				// smoothing.
				Map2Mesh(rho, nex[0]*nd, ney[0]*nd, ndv, rhoVis);

				// FILTERING/SMOOTHING OF VISUALISAITON
				H2.MatVecProd(rhoVis, rhoVisSmooth);
				// Dividing by the row sums in Hs2 makes the smoothing a weighted average, so a
				// uniform field is left unchanged.
				for (int el = 0; el < ndesVis; el++) {
					rhoVisSmooth[el] = rhoVisSmooth[el] / Hs2[el];
				}
				

				// With beta 6 and eta 0.5 the mapping sends 0 to 0, 0.5 to 0.5 and 1 to 1 while
				// pushing other values toward 0 or 1. The loop bound equals ndesVis.
				if (heaviProj == 1) {
					float beta = 6f;
					float eta = 0.5f;
					for (int el = 0; el < ndes[0]*ndv*ndv; el++) {
						rhoVisSmooth[el] = ((float)Math.Tanh(beta*eta) + (float)Math.Tanh(beta*(rhoVisSmooth[el]-eta))) 
                            / ((float)Math.Tanh(beta*(eta)) + (float)Math.Tanh(beta*(1f-eta)));


                    }					
				}					
				// COLOR ARRAY
				for (int ex = 0; ex < nex[0]*nd*ndv; ex++) {
					// The smoothed field is indexed x*height+y, but colorArray is stored x +
					// y*width; 1-density makes solid cells 0.
					for (int ey = 0; ey < ney[0]*nd*ndv; ey++) {
						float cval = 1-rhoVisSmooth[ex*ney[0]*nd*ndv+ey];						
						colorArray[ex + ey*nex[0]*nd*ndv] = cval;
					}
				}
				updated = true;  //flag meshupdate

				// Largest absolute density change of this iteration; it drives both the
				// convergence test and slow motion.
				change=0;
				for(int i=0;i<ndes[0];i++){
					change=Mathf.Max((float)(Math.Abs(rhoold[i]-rho[0].GetVal(i))), change);
				}
				
				
				runningSlowmotion = change < 0.001f;
				
				if(runningSlowmotion) {
					Thread.Sleep(SLOWMOTION_WAIT_MS);
				}
			}
		}
	}
	
	
	//Multigrid state solve
	private void SolveStateMG(int loop) {
		//Restrict the design variables from finest mesh down
		for(int k=0;k<nlevels-1;k++	){
			// Averages 2x2 fine design cells into each coarse one, so the coarse stiffness
			// reflects the current fine design.
			Rx[k].MatVecProd(rho[k].vals,rho[k+1].vals);
		}
		
		// Forces at the same node add up; the x component goes to the even dof and the y component
		// to the odd one.
		for(int i=0;i<ndof[0];i++){ F[i]=0f; }
		for(int i=0;i<forces.Length;i++){
			int x=2*(forces[i].positionX*ny+forces[i].positionY);
			int y=2*(forces[i].positionX*ny+forces[i].positionY)+1;
			F[x]+=forces[i].directionX; F[y]+=forces[i].directionY;
		}
		
		// Each support fixes one dof, and directionX cast to int picks the component: 0 for x, 1
		// for y.
		int[] fixedDofs=new int[supports.Length];
		for(int i=0;i<supports.Length;i++){
			int fixedDof=2*(supports[i].positionX*ny + supports[i].positionY)+ (int)supports[i].directionX;
			fixedDofs[i]=fixedDof;
		}
		
		// The 1e7 penalty marks fixed dofs; level 0 does not add it to KK[0], where the fixed dofs
		// are instead enforced by zeroing residual entries.
		penalVec[0].SetZero();
		for(int i=0;i<fixedDofs.Length;i++){
			penalVec[0].SetVal(fixedDofs[i],1e7f);
		}
		
		// Transfers the penalty pattern to the coarse level through the transpose of Ruf, whose
		// columns were rescaled by their sums in SetStateMGOperators.
		for(int k=0;k<nlevels-1;k++){
			Ruf[k].MatVecProdT(penalVec[k].vals,penalVec[k+1].vals);
		}
		
		for(int level=0;level<nlevels;level++){
			Assemble(level);
		}
		// Adds the penalty to the coarse diagonals only, so coarse matrices stay nonsingular for
		// the LDL factorisation.
		for(int level=1;level<nlevels;level++){
			for(int i=0;i<ndof[level];i++){
				KK[level].AddValue(i,i,penalVec[level].GetVal(i));
			}
		}
		// Symbolic analysis depends only on the sparsity pattern, which is fixed, while numeric
		// factorisation must follow the changing densities each iteration.
		if(loop==1){
			LDL.Symbolic(KK[nlevels-1]);
		}

		LDL.Factorize(KK[nlevels-1]);
		SolvePCG(fixedDofs);
	}
	
	//MG PCG solver
	private void SolvePCG(int[] fdof){
		// Damping factor for the Jacobi smoother inside the V-cycle.
		float omega=.7f;		
		float[] r=new float[ndof[0]];
		float[] d=new float[ndof[0]];
		float[] q=new float[ndof[0]];
		float[] z=new float[ndof[0]];

		for(int i=0;i<ndof[0];i++){
			r[i]=0; d[i]=0; q[i]=0; z[i]=0;
		}
		
		// With u zeroed beforehand, r equals F; fixed dofs are then removed from the residual.
		KK[0].MatVecProd(u,q);
		for(int i=0;i<ndof[0];i++){
			r[i]=F[i]-q[i];
		}
		for(int i=0;i<fdof.Length;i++){
			r[fdof[i]]=0f;
		}
		
		float rho1=0;    float rho2=0;  float alpha=0; 
		float beta=0;    float pq=0;    int iter=0;
		// The tolerance is relative to |F|. With no forces both norms are 0, the ratio is NaN and
		// the comparison is false, so u stays zero.
		float norm1=Mathf.Sqrt(dotProd(F,F,ndof[0]));
		float norm_r=Mathf.Sqrt(dotProd(r,r,ndof[0]));
		
		while((iter<cg_imax) && (norm_r/norm1 > cg_rtol)){
			iter=iter+1;
			
			for(int i=0;i<ndof[0];i++){
				z[i]=0f;
			}
			// The preconditioner is one V-cycle applied to r starting from z = 0.
			VCycle(0,z,r,omega,fdof,cg_njac);
			
			rho1=dotProd(r,z,ndof[0]);
			if(iter==1){
				for(int i=0;i<ndof[0];i++){
					d[i]=z[i];
				}
			}
			else {
				// Fletcher-Reeves style update: d becomes beta*d + z through AXPY.
				beta=rho1/rho2;
				AXPY(beta,d,z,ndof[0]);
			}
			
			KK[0].MatVecProd(d,q);
			// Zeroing q at fixed dofs keeps search directions from building residual there.
			for(int i=0;i<fdof.Length;i++){
				q[fdof[i]]=0f;
			}
			
			pq=dotProd(d,q,ndof[0]);
			alpha=rho1/pq;		
			// u += alpha*d and r -= alpha*q, so r tracks F - K*u without a new product.
			XPAY(alpha,u,d,ndof[0]);
			XPAY(-1*alpha,r,q,ndof[0]);
			
			rho2=rho1;
			norm_r=(Mathf.Sqrt(dotProd(r,r,ndof[0])));
		}
	}
	
	//Multigrid v-cylce
	private void VCycle(int level,float[] z,float[] r,float omega,int[] fdof,int njac){
		// At the coarsest level the solution is taken from r after LDL.Solve and copied into z, so
		// the caller's zc array is overwritten.
		if(level==nlevels-1){
		LDL.Solve(r);
		for(int i=0;i<ndof[level];i++){
			z[i]=r[i];
			}
		}
		else {
			float[] res=new float[ndof[level]];
			float[] dv=new float[ndof[level]];
			float[] zc=new float[ndof[level+1]];
			float[] a=new float[ndof[level+1]];
			
			// Pre-smoothing, then the residual after smoothing is restricted, corrected on the
			// coarser level, prolonged back and added to z.
			JacobiSmooth(level,z,r,omega,fdof,njac);
			KK[level].MatVecProd(z,dv);
			
			for(int i=0;i<ndof[level];i++){
				res[i]=r[i]-dv[i];
			}
			
			if(level==0){
				for(int i=0;i<fdof.Length;i++){
					res[fdof[i]]=0f;
				}
			}
			
			// Ru is plain injection, taking the residual at fine nodes that coincide with coarse
			// nodes.
			Ru[level].MatVecProd(res,zc);
			
			VCycle(level+1,a,zc,omega,fdof,njac);
			
			// Reuses res to hold the prolonged coarse correction; fixed dofs are zeroed again on
			// the fine level.
			Pu[level].MatVecProd(a,res);
			
			if(level==0){
				for(int i=0;i<fdof.Length;i++){
					res[fdof[i]]=0;
				}
			}
			
			for(int i=0;i<ndof[level];i++){
				z[i]+=res[i];
			}
			
			// Post-smoothing with the same sweep count keeps the V-cycle symmetric.
			JacobiSmooth(level,z,r,omega,fdof,njac);
		}
	}
	
	//Point iterations for dofs
	private void JacobiSmooth(int level,float[] xv,float[] r,float omega,int[] fdof,int njac){
		// Damped Jacobi: xv += omega/diag * (r - K*xv). At level 0 the K*xv term is dropped on
		// fixed dofs.
		if(level==0){
			float[] temp=new float[ndof[level]];		
			float[] diag=KK[level].GetDiag();
			
			for(int iter=0;iter<njac;iter++){
				KK[level].MatVecProd(xv,temp);
				
				for(int i=0;i<fdof.Length;i++){
					temp[fdof[i]]=0;
				}
				
				for(int i=0;i<ndof[level];i++){
					xv[i]=xv[i]-omega*1.0f/diag[i]*temp[i]+omega*1.0f/diag[i]*r[i];
				}
			}
		}
		else{
			float[] temp=new float[ndof[level]];
			float[] diag=KK[level].GetDiag();
			
			// Coarser levels would get njac*(level+1)^2 sweeps, such as 36 at level 2, but with
			// two levels VCycle only smooths level 0.
			for(int iter=0;iter<njac*Math.Pow(level+1,2);iter++){
				KK[level].MatVecProd(xv,temp);

				for(int i=0;i<ndof[level];i++){
					xv[i]=xv[i]-omega*1.0f/diag[i]*temp[i]+omega*1.0f/diag[i]*r[i];
				}
			}
		}	
	}
	
	//Sets the stencils for restricting displacements and forces. Called only at for setup.
	private void SetStateMGOperators(){
		//Set the density restriction operators. Full weigthing from just four cells.
		for(int level=0;level<nlevels-1;level++){			
			// Design values are indexed x*column+y, so a coarse cell maps to the 2x2 block
			// starting at outmati. Example with fine column 8 and coarse column 4: coarse index 4
			// (x=1, y=0) averages fine 16, 17, 24 and 25.
			for(int ratex=0;ratex<nex[level+1]*nd;ratex++){
				for(int ratey=0;ratey<ney[level+1]*nd;ratey++){
					int inmati=ratex*(ney[level+1]*nd)+ ratey;
					int outmati=ratex*2*ney[level]*nd+ratey*2;
					
					Rx[level].AddValue(inmati,outmati,0.25f);//1.0f/4.0f
					Rx[level].AddValue(inmati,outmati+1,0.25f);
					Rx[level].AddValue(inmati,outmati+ney[level]*nd,0.25f);
					Rx[level].AddValue(inmati,outmati+ney[level]*nd+1,0.25f);
				  }
			}
			Rx[level].Assemble();
		}
		
		//Set the displacement prolongation operators
		float[] wp={1.0f,0.5f,0.25f};
		int j=0; int k=0; int l=0;

		for(int level=0;level<nlevels-1;level++){			
			for(int ratex=0;ratex<nex[level+1]+1;ratex++){
				for(int ratey=0;ratey<ney[level+1]+1;ratey++){
					l=ratex*(ney[level+1]+1)+ratey;
					
					//pi,pj,pk Finer mesh indicies of element
					int pi=ratex*2;
					int pj=ratey*2;
					
					// Visits fine nodes within one step of the fine node (2x, 2y) that matches
					// coarse node l, clipped at the mesh edge.
					for(int i=Mathf.Max(pi-1,0);i<Mathf.Min(pi+2,nex[level]+1);i++){
						for(int j2=Mathf.Max(pj-1,0);j2<Mathf.Min(pj+2,ney[level]+1);j2++){
							k=i*(ney[level]+1)+j2;
							
							// Distance 0 gives weight 1, distance 1 gives 0.5 and the diagonal
							// distance sqrt(2) gives 0.25, which is bilinear interpolation.
							double dist=(1.0f-Math.Sqrt((pi-i)*(pi-i)+(pj-j2)*(pj-j2)));
							if(dist==1.0f){ j=0; }
							else if(dist==0){ j=1; }
							else {j=2; }
							
							Pu[level].AddValue(2*k,2*l,wp[j]);
							Pu[level].AddValue(2*k+1,2*l+1,wp[j]);
						}
					}
				}
			}
			Pu[level].Assemble();
		
		//Set the displacement restriction operators		
			for(int i=0;i<nex[level+1]+1;i++){
				for(int j2=0;j2<ney[level+1]+1;j2++){
					// Coarse node (i, j2) sits on fine node (2i, 2*j2); only that pair gets weight
					// 1.
					l=(i*2)*(ney[level]+1)+j2*2;
					k=i*(ney[level+1]+1)+j2;
					//One-to-one is what is currently being used
					Ru[level].AddValue(2*k,2*l,1f);
					Ru[level].AddValue(2*k+1,2*l+1,1f);
				}
			}
			Ru[level].Assemble();
		
		//Prolongation operator for the penalty terms
			Ruf[level].CopyMat(Pu[level]);
			// Ruf starts as a quarter of Pu. For an interior coarse node a Pu column sums to
			// 1+4*0.5+4*0.25 = 4, so the quarter gives 1.
			Ruf[level].Scale(.25f);
			
			float[] temp1=new float[ndof[level]];
			float[] temp2=new float[ndof[level+1]];
			
			for(int n=0;n<ndof[level];n++){
				temp1[n]=1;
			}
			// temp2 receives the column sums of the scaled matrix, which ScaleInvCols then
			// receives to rescale the columns.
			Ruf[level].MatVecProdT(temp1,temp2);
			Ruf[level].ScaleInvCols(temp2);
		}
	}
	
	//x=x+ay
	private void XPAY(float a,float[] x,float[] y,int dofs){
		for(int i=0;i<dofs;i++){
			x[i]=x[i]+a*y[i];
			}
	}
	
	//x=ax+y
	private void AXPY(float a,float[] x,float[] y,int dofs){
		for(int i=0;i<dofs;i++){
			x[i]=a*x[i]+y[i];
			}
	}
	
	//v1*v2
	private float dotProd(float[] v1,float[] v2,int dofs){
		float val=0;
		for(int i=0;i<dofs;i++){
			val+=v1[i]*v2[i];
		}
		return val;
	}	

	//Assemble the stiffness matrix
	private void Assemble(int level){ 
		// Rebuilt from zero each call because densities change every iteration.
		KK[level].SetZero();
		float scalar,val;
		for(int cellx=0;cellx<nex[level];cellx++){
			for(int celly=0;celly<ney[level];celly++){
				// Node numbers use stride ney+1. The dof list runs over nodes (x,y), (x+1,y),
				// (x+1,y+1) and (x,y+1), the order KE expects.
				int cellNumber1=(ney[level]+1)*cellx+celly;
				int cellNumber2=(ney[level]+1)*(cellx+1)+celly;
				
				int[] cellNumberVec={2*cellNumber1,2*cellNumber1+1,2*cellNumber2,2*cellNumber2+1,2*cellNumber2+2,2*cellNumber2+3,2*cellNumber1+2,2*cellNumber1+3};
				int kecounter=0;
				
				for(int i=0;i<nd;i++){
					for(int j=0;j<nd;j++){
						// Each design cell in the element scales its own KE block by rho^penal.
						// Example: rho=0.5 with penal 3 gives 0.125.
						scalar=Mathf.Pow(rho[level].GetVal(celly*nd+i+(cellx*nd+j)*ney[level]*nd),penal);
						for(int n=0;n<8;n++){
							for(int k=0;k<8;k++){
								val=scalar*KE[(n + kecounter*8)*8+k];
								KK[level].AddValue(cellNumberVec[n],cellNumberVec[k],val);
							}
						}
						kecounter++;
					}
				}
			}
		}
		KK[level].Assemble();
	}
	
	//Project densities to visualisation
	private void Map2Mesh(MVector[] x,int nx1,int ny1,int nd,float[] xP){
		// Both the source and target are indexed column-major, with ny1 and ny1*nd as the column
		// lengths.
		for(int i=0;i<ny1;i++){
			for(int j=0;j<nx1;j++){
				for(int k=0;k<nd;k++){
					for(int l=0; l<nd; l++){
						xP[i*nd+k+(j*nd+l)*ny1*nd]= x[0].GetVal(i+j*ny1);	
					}
				}
			}
		}
	}
	
	//Calculate objective function and sensitivity
	private void SetObjectivePlusSens() {
		// Accumulates compliance and its raw derivative over every design cell using the current
		// displacements u.
		f=0;
		for(int celly=0;celly<ney[0];celly++){
			for (int cellx = 0; cellx < nex[0]; cellx++){
				int cellNumber1=ny*cellx+celly;
				int cellNumber2=ny*(cellx+1)+celly;
				
				int[] cellNumberVec={2*cellNumber1,2*cellNumber1+1,2*cellNumber2,2*cellNumber2+1,2*cellNumber2+2,2*cellNumber2+3,2*cellNumber1+2,2*cellNumber1+3};
				float scalar,dscalar;
				int kecounter=0;
				
				for(int i=0;i<nd;i++){
					for(int j=0;j<nd;j++){
						scalar=Mathf.Pow(rho[0].GetVal(celly*nd+i+(cellx*nd+j)*ney[0]*nd),penal);
						// Derivative of rho^penal. Example: rho=0.5 gives -3*0.25 = -0.75.
						dscalar=-1*penal*Mathf.Pow(rho[0].GetVal(celly*nd+i+(cellx*nd+j)*ney[0]*nd),penal-1);
						
						float val=0;
						
						for(int k=0;k<8;k++){
							for(int p=0;p<8;p++){
								val+=u[cellNumberVec[k]]*KE[(k + kecounter*8)*8+p]*u[cellNumberVec[p]];
							}
						}
						// Clamping round-off negatives keeps df at or below zero, which OC needs
						// for the square root of -df/lambda.
						if(val<0){
							val=0;
						}
						f+=scalar*val;
						df[celly*nd+i+(cellx*nd+j)*ney[0]*nd]=dscalar*val;
						kecounter++;
					}
				}
			}
		}
	}
	
	//Set the scaling factors for use in the filtering and smoothing
	private void SetFilterMat()	{
		// Builds the sensitivity filter H1 and its row sums Hs1, then the visualisation filter H2
		// and its sums Hs2.
		int nex2=nex[0]*nd;
		int ney2=ney[0]*nd;
		
		int n1, n2;
		float val;
		
		for(int i=0;i<nex2;i++){
			for(int j=0;j<ney2;j++){
				n1=i*ney2+j;
				for(int k=Mathf.Max(i-(int)Math.Ceiling(rmin)-1, 0); k<Mathf.Min(i+(int)(Math.Ceiling(rmin)), nex2);k++) {
					for(int l=Mathf.Max(j-(int)Math.Ceiling(rmin)-1, 0); l<Mathf.Min(j+(int)(Math.Ceiling(rmin)), ney2); l++) {
						n2=k*ney2+l;
						// Weight falls off linearly with distance. With rmin 2.6: distance 1 gives
						// 1.6, sqrt(2) about 1.19, 2 gives 0.6, and 3 or more gives 0.
						val=Mathf.Max(0,rmin-Mathf.Sqrt((i-k)*(i-k)+(j-l)*(j-l)));
						H1.AddValue(n1,n2,val);
					}
				}
			}
		}
		H1.Assemble();
		
		float[] a=new float[ndes[0]];
		for(int i=0;i<ndes[0];i++){a[i]=1;}
		
		// Multiplying by a vector of ones gives the row sums used as the denominators.
		H1.MatVecProd(a,Hs1);
		
		nex2=nex[0]*nd*ndv;
		ney2=ney[0]*nd*ndv;
		
		//Set the scaling factors for use in the visualisation filtering and smoothing
		for(int i=0;i<nex2;i++){
			for(int j=0;j<ney2;j++){
				n1=i*ney2+j;
				// Only positive weights are stored. With rminVis 2, neighbours weigh 1, diagonals
				// about 0.59, and distance-2 cells are dropped.
				for(int k=Mathf.Max(i-(int)Math.Floor(rminVis), 0); k<Mathf.Min(i+(int)Math.Floor(rminVis)+1, nex2);k++) {
					for(int l=Mathf.Max(j-(int)Mathf.Floor(rminVis),0);l<Mathf.Min(j+(int)Math.Floor(rminVis)+1, ney2);l++) {
						n2=k*ney2+l;	
						val=Mathf.Max(0,rminVis-Mathf.Sqrt((i-k)*(i-k)+(j-l)*(j-l)));	
						if(val>0){
							H2.AddValue(n1,n2,val);
						}
					}
				}
			}
		}
		H2.Assemble();
		
		float[] b=new float[ndesVis];
		for(int i=0;i<ndesVis;i++){
			b[i]=1;
		}
		
		H2.MatVecProd(b,Hs2);
	}


	//Optimality criteria design update
	private void OC() {		
		// Bisects the Lagrange multiplier until the new densities meet the volume target, then
		// writes them into rho[0].
		float[] rhonew=new float[ndes[0]];
		
		float lowerBisectionBound=0; 
		float upperBisectionBound=1e9f;
		
		float step=.2f;
		// Stops when the bracket's relative width is at most 1e-3; starting from [0, 1e9] this
		// takes a few dozen halvings.
		while((upperBisectionBound-lowerBisectionBound)/(lowerBisectionBound+upperBisectionBound) > 1e-3f){
			g=0;
			
			float lambda=.5f*(upperBisectionBound+lowerBisectionBound);
			for(int el=0;el<ndes[0];el++){	
				 // Scales rho by sqrt(-df/lambda) and clamps to a 0.2 move limit and to [0.01, 1].
				 // Example: rho=0.5 and scale result 0.9 give 0.7.
				 rhonew[el]=Mathf.Max(.01f,Mathf.Max(rho[0].GetVal(el)-step,Mathf.Min(1,Mathf.Min(rho[0].GetVal(el)+step,
				                     rho[0].GetVal(el)*Mathf.Sqrt((-1.0F*df[el]/lambda))))));
				g=g+rhonew[el];
			}
			// A positive g means excess material, so lambda rises by moving the lower bound up.
			g=g/(volfrac*ndes[0])-1;
			if(g>0){
				lowerBisectionBound=lambda;
			} else {
				upperBisectionBound=lambda;
			}
		}// while end

		for(int ii=0;ii<ndes[0];ii++){
			rho[0].SetVal(ii, rhonew[ii]);
		}
	}
	
	/// <summary>
	/// Clearing running ends both loops once the current iteration step finishes; destroyed blocks
	/// any restart.
	/// </summary>
	public override void Destroy () {
		running = false;
		destroyed = true;
	}
	
	/// <summary>
	/// Swaps array references only; the new loads and supports take effect at the next SolveStateMG
	/// and volfrac at the next OC.
	/// </summary>
	public override void UpdateSettings(TopologyOptimizationData dataUpdate) {
		TopologyOptimizationComponentData[] receivedForces = dataUpdate.loads;
		TopologyOptimizationComponentData[] receivedSupports = dataUpdate.supports;
		float volfrac = dataUpdate.volfrac;
		PassiveElements blocks = dataUpdate.blocks;
		this.volfrac = volfrac;
		forces = receivedForces;
		supports = receivedSupports;
	}
	
	//Finite element stiffness matrix element for nd design variables per element
	private void SetKE(int nnd){	
        // Plane-stress factor L = E0/(1-nu^2), about 1.099 for nu 0.3.
        float E0=1;
        float nu=.3f;
        float L=E0/(1-nu*nu);
        if(nnd==1){
            SetKE();
        return;
        }
        // The reference square [-1,1] is split into nnd x nnd sub-cells of size a by b, and each
        // block is evaluated at a sub-cell centre. Example with nnd=2: centres at -0.5 and 0.5,
        // with r varying fastest in counter.
        float a=2.0f/nnd;
        float b=2.0f/nnd;

        float ival=-1+a/2; float jval=-1+b/2;
        float[,] temp=new float[8,8];
        int counter=0;

        for(int j=0;j<nnd;j++){
            for(int i=0;i<nnd;i++){
                float r=ival+i*a; 
                float s=jval+j*b;

                float c3=0.09375f*L;
                float Ls=L*s;
                float Ls8=Ls/8f;
                float ss=s*s;
                float Lss=L*ss;
                float Lss16=Lss/16f;
                float Lr=L*r;
                float Lr16=Lr/16f;
                float rr=r*r;
                float Lrr=L*rr;
                float Lrr32=Lrr/32f;
                float Lnu=L*nu;
                float Lnu32=Lnu/32f;
                float Lnur=Lnu*r;
                float Lnur16=Lnur/16f;
                float Lnurr32=Lnu*rr/32f;
                float Lnus=Lnu*s;
                float Lnurs=Lnu*r*s;
                float Lrs=Lr*s;
                float k01=Lnu-Lnur-Lnus+Lnurs+L-Lr-Ls+Lrs;
                float L32=L/32f;
                float k02=-L32+Ls8-Lss16-Lnu32-Lrr32+Lnurr32;
                float Lnu3_32=0.09375f*Lnu;
                float Lnur32=Lnur/32f;
                float Lnus3_32=0.09375f*Lnus;
                float Lnurs32=Lnurs/32f;
                float Lr32=Lr/32f;
                float Ls32=Ls/32f;
                float Lrs32=Lrs/32f;
                float k03=Lnu3_32+Lnur32-Lnus3_32-Lnurs32-L32+Lr32+Ls32-Lrs32;
                float k04=-c3+Lss16+Lnu32+Lrr32-Lnurr32;
                float Lnur3_32=0.09375f*Lnur;
                float k05=-Lnu32-Lnur3_32+Lnus3_32+Lnurs32-L32-Ls32+Lr32+Lrs32;
                float k06=L32-Lss16+Lr16+Lnu32-Lnur16-Lrr32+Lnurr32;
                float Lnus32=Lnus/32f;
                float k07=-Lnu3_32+Lnur3_32+Lnus32-Lnurs32+L32-Lr32+Ls32-Lrs32;
                float Lr8=Lr/8f;
                float Lrr16=Lrr/16f;
                float Ls16=Ls/16f;
                float Lss32=Lss/32f;
                float Lnus16=Lnus/16f;
                float Lnuss32=Lnu*ss/32f;
                float k12=-Lnu3_32+Lnur32+Lnus3_32-Lnurs32+L32+Lr32-Ls32-Lrs32;
                float k13=L32-Lrr16+Ls16+Lnu32-Lnus16-Lss32+Lnuss32;
                float k14=-Lnu32+Lnur3_32-Lnus3_32+Lnurs32-L32+Ls32-Lr32+Lrs32;
                float k15=-c3+Lrr16+Lnu32+Lss32-Lnuss32;
                float k16=Lnu3_32+Lnus32-Lnur3_32-Lnurs32-L32+Lr32+Ls32-Lrs32;
                float k17=-L32+Lr8-Lrr16-Lnu32-Lss32+Lnuss32;
                float k23=-Lnu-Lnur+Lnus+Lnurs-L+Ls-Lr+Lrs;
                float k24=L32-Lss16-Lr16+Lnu32+Lnur16-Lrr32+Lnurr32;
                float k25=Lnu3_32+Lnur3_32-Lnus32-Lnurs32-L32-Ls32-Lr32-Lrs32;
                float k27=Lnu32-Lnur3_32-Lnus3_32+Lnurs32+L32+Ls32+Lr32+Lrs32;
                float k34=-Lnu3_32-Lnus32-Lnur3_32-Lnurs32+L32+Lr32-Ls32-Lrs32;
                float k35=-L32-Lr8-Lrr16-Lnu32-Lss32+Lnuss32;
                float k36=Lnu32+Lnus3_32+Lnur3_32+Lnurs32+L32-Lr32-Ls32+Lrs32;
                float k45=Lnu+Lnus+Lnur+Lnurs+L+Ls+Lr+Lrs;
                float k46=-L32-Ls8-Lss16-Lnu32-Lrr32+Lnurr32;
                float k47=Lnu3_32+Lnus3_32-Lnur32-Lnurs32-L32-Ls32-Lr32-Lrs32;
                float k56=-Lnu3_32-Lnus3_32-Lnur32-Lnurs32+L32-Lr32+Ls32-Lrs32;
                float k57=L32-Lrr16-Ls16+Lnu32+Lnus16-Lss32+Lnuss32;
                float k67=-Lnu+Lnur-Lnus+Lnurs-L-Ls+Lr+Lrs;

                temp[0,0]=c3-Ls8+Lss16-Lr16+Lrr32-Lnu32+Lnur16-Lnurr32;
                temp[0,1]=k01/32f;
                temp[0,2]=k02;
                temp[0,3]=k03;
                temp[0,4]=k04;
                temp[0,5]=k05;
                temp[0,6]=k06;
                temp[0,7]=k07;
                temp[1,0]=k01/32f;
                temp[1,1]=c3-Lr8+Lrr16-Ls16+Lss32-Lnu32+Lnus16-Lnuss32;
                temp[1,2]=k12;
                temp[1,3]=k13;
                temp[1,4]=k14;
                temp[1,5]=k15;
                temp[1,6]=k16;
                temp[1,7]=k17;
                temp[2,0]=k02;
                temp[2,1]=k12;
                temp[2,2]=c3-Ls8+Lss16+Lr16+Lrr32-Lnu32-Lnur16-Lnurr32;
                temp[2,3]=k23/32f;
                temp[2,4]=k24;
                temp[2,5]=k25;
                temp[2,6]=k04;
                temp[2,7]=k27;
                temp[3,0]=k03;
                temp[3,1]=k13;
                temp[3,2]=k23/32f;
                temp[3,3]=c3+Lr8+Lrr16-Ls16+Lss32-Lnu32+Lnus16-Lnuss32;
                temp[3,4]=k34;
                temp[3,5]=k35;
                temp[3,6]=k36;
                temp[3,7]=k15;
                temp[4,0]=k04;
                temp[4,1]=k14;
                temp[4,2]=k24;
                temp[4,3]=k34;
                temp[4,4]=c3+Ls8+Lss16+Lr16+Lrr32-Lnu32-Lnur16-Lnurr32;
                temp[4,5]=k45/32f;
                temp[4,6]=k46;
                temp[4,7]=k47;
                temp[5,0]=k05;
                temp[5,1]=k15;
                temp[5,2]=k25;
                temp[5,3]=k35;
                temp[5,4]=k45/32f;
                temp[5,5]=c3+Lr8+Lrr16+Ls16+Lss32-Lnu32-Lnus16-Lnuss32;
                temp[5,6]=k56;
                temp[5,7]=k57;
                temp[6,0]=k06;
                temp[6,1]=k16;
                temp[6,2]=k04;
                temp[6,3]=k36;
                temp[6,4]=k46;
                temp[6,5]=k56;
                temp[6,6]=c3+Ls8+Lss16-Lr16+Lrr32-Lnu32+Lnur16-Lnurr32;
                temp[6,7]=k67/32f;
                temp[7,0]=k07;
                temp[7,1]=k17;
                temp[7,2]=k27;
                temp[7,3]=k15;
                temp[7,4]=k47;
                temp[7,5]=k57;
                temp[7,6]=k67/32f;
                temp[7,7]=c3-Lr8+Lrr16+Ls16+Lss32-Lnu32-Lnus16-Lnuss32;

                for(int k=0;k<8;k++){
                    for(int l=0;l<8;l++){
                        // Multiplying by 4/nd^2, the area a*b of one sub-cell, acts as one-point
                        // integration, so the blocks together make the whole element.
                        KE[(k + counter*8)*8+l]=temp[k,l]*4*1.0f/nd*1.0f/nd;
                    }
                }
                counter++;
            }
        }
    }
	/// <summary>
	/// Single-block case for one design cell per element: fills the symmetric 8x8 matrix row by row
	/// from the k table.
	/// </summary>
	private void SetKE(){
        float E0 =1;
        float nu=.3f;
		
        //Single design variable per element
        float[] k=new float[9]{0,1f/2f-nu/6f,1f/8f+nu/8f,-1f/4f-nu/12,-1f/8f+3*nu/8f,-1f/4f+nu/12f,-1f/8f-nu/8f,nu/6f,1f/8f-3*nu/8f};
        // The k table sets the entry values, and the index pattern below places them in the dof
        // order used by Assemble.
        float L=E0/(1-nu*nu);
        
        //Element stiffness matrix
        KE[0]=L*k[1];
        KE[1]=L*k[2];
        KE[2]=L*k[3];
        KE[3]=L*k[4];
        KE[4]=L*k[5];
        KE[5]=L*k[6];
        KE[6]=L*k[7];
        KE[7]=L*k[8];
        
        KE[8]=L*k[2];
        KE[9]=L*k[1];
        KE[10]=L*k[8];
        KE[11]=L*k[7];
        KE[12]=L*k[6];
        KE[13]=L*k[5];
        KE[14]=L*k[4];
        KE[15]=L*k[3];

        KE[16]=L*k[3];
        KE[17]=L*k[8];
        KE[18]=L*k[1];
        KE[19]=L*k[6];
        KE[20]=L*k[7];
        KE[21]=L*k[4];
        KE[22]=L*k[5];
        KE[23]=L*k[2];

        KE[24]=L*k[4];
        KE[25]=L*k[7];
        KE[26]=L*k[6];
        KE[27]=L*k[1];
        KE[28]=L*k[8];
        KE[29]=L*k[3];
        KE[30]=L*k[2];
        KE[31]=L*k[5];

        KE[32]=L*k[5];
        KE[33]=L*k[6];
        KE[34]=L*k[7];
        KE[35]=L*k[8];
        KE[36]=L*k[1];
        KE[37]=L*k[2];
        KE[38]=L*k[3];
        KE[39]=L*k[4];

        KE[40]=L*k[6];
        KE[41]=L*k[5];
        KE[42]=L*k[4];
        KE[43]=L*k[3];
        KE[44]=L*k[2];
        KE[45]=L*k[1];
        KE[46]=L*k[8];
        KE[47]=L*k[7];

        KE[48]=L*k[7];
        KE[49]=L*k[4];
        KE[50]=L*k[5];
        KE[51]=L*k[2];
        KE[52]=L*k[3];
        KE[53]=L*k[8];
        KE[54]=L*k[1];
        KE[55]=L*k[6];

        KE[56]=L*k[8];
        KE[57]=L*k[3];
        KE[58]=L*k[2];
        KE[59]=L*k[5];
        KE[60]=L*k[4];
        KE[61]=L*k[7];
        KE[62]=L*k[6];
        KE[63]=L*k[1];
	}

}
