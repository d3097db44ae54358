// Copies xCopyTex texel for texel.
#include "Fluid.fxh"

texture xCopyTex;

sampler CopySampler = sampler_state { Texture = <xCopyTex>; MinFilter = Point; MagFilter = Point; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
    return tex2D(CopySampler, uv);
}

technique Copy
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
