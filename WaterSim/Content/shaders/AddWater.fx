// Writes the initial water field: water (1) everywhere.
#include "Fluid.fxh"

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
    return float4(1, 1, 1, 1);
}

technique AddWater
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
